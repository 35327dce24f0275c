/*
 * Puts the controller URL, exactly as the command carries it, on the shown sign-in step and
 * submits that step.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Fills in and submits the pending controller-URL step; the step normalises the URL.
    /// </summary>
    public class SetUrlContractLogic : ContractLogicBase<SetUrlContract>
    {
        public SetUrlContractLogic(SetUrlContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            // Throws InvalidOperationException before anything is written when no step is pending
            // or the first pending step is not a controller-URL one.
            var step = actionCenter.GetCurrentStep<ControllerUrlLoginAction>();
            step.ControllerUrlDisplayString = Contract.Url;
            step.Submit();
        }
    }
}
