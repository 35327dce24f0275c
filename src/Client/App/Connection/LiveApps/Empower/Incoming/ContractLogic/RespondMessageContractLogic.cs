using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Dismisses the message with this id.
    /// </summary>
    public class RespondMessageContractLogic : ContractLogicBase<RespondGenericContract>
    {
        public RespondMessageContractLogic(RespondGenericContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            // The generic contract is shared with other answers; this type alone makes it a
            // message dismissal.
            actionCenter.Answer(Contract.Id, Contract, typeof(LiveDisplayMessageActionContract));
        }
    }
}
