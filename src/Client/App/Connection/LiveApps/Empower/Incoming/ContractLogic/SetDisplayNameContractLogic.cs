using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Fills in and submits the pending display-name step.
    /// </summary>
    public class SetDisplayNameContractLogic : ContractLogicBase<SetDisplayNameContract>
    {
        public SetDisplayNameContractLogic(SetDisplayNameContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            var step = actionCenter.GetCurrentStep<SetDisplayNameAction>();
            // The contract's Name has to be on the step before Submit, which works with whatever
            // the step holds.
            step.DisplayName = Contract.Name;
            step.Submit();
        }
    }
}
