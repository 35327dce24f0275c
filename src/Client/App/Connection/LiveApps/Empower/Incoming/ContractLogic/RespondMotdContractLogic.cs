using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Dismisses the message of the day with this id.
    /// </summary>
    public class RespondMotdContractLogic : ContractLogicBase<RespondGenericContract>
    {
        public RespondMotdContractLogic(RespondGenericContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            // The same generic contract dismisses plain messages too; this type marks it as the
            // message of the day.
            actionCenter.Answer(Contract.Id, Contract, typeof(LiveMotdActionContract));
        }
    }
}
