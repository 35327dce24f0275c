using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Confirms the client update offered under this id.
    /// </summary>
    public class RespondClientUpdateContractLogic : ContractLogicBase<RespondGenericContract>
    {
        public RespondClientUpdateContractLogic(RespondGenericContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            // The same generic contract answers other prompts too; only this type ties the answer
            // to the client-update offer.
            actionCenter.Answer(Contract.Id, Contract, typeof(LiveNewClientUpdateContract));
        }
    }
}
