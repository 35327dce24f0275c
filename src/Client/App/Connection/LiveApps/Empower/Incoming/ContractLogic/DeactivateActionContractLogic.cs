using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Cancels the user action with this id.
    /// </summary>
    public class DeactivateActionContractLogic : ContractLogicBase<UserActionContract>
    {
        public DeactivateActionContractLogic(UserActionContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            // Found by the contract's id rather than as the current step, so any open action can
            // be cancelled.
            actionCenter.GetAction(Contract.Id).Cancel();
        }
    }
}
