using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Answers the reason prompt with this id, which ends it; nothing takes the reason further.
    /// </summary>
    public class RespondReasonContractLogic : ContractLogicBase<RespondReasonContract>
    {
        public RespondReasonContractLogic(RespondReasonContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            actionCenter.GetAction<ReasonAction>(Contract.Id).Answer();
        }
    }
}
