using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.Logic.Components.UserApproval;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Gives the pending user approval.
    /// </summary>
    public class VerifyUserApprovalContractLogic : ContractLogicBase<VerifyUserApprovalContract>
    {
        public VerifyUserApprovalContractLogic(VerifyUserApprovalContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            // The contract can only approve, never decline. The pending action is found by its
            // type, not by an id.
            actionCenter.GetPending<UserApprovalAction>().Approve();
        }
    }
}
