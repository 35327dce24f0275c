using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Cancels the pending sign-in step.
    /// </summary>
    public class CancelLoginContractLogic : ContractLogicBase<EmptyContract>
    {
        public CancelLoginContractLogic(EmptyContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            // Cancels the current login step; the empty contract has nothing to check.
            actionCenter.GetCurrentStep<LoginAction>().Cancel();
        }
    }
}
