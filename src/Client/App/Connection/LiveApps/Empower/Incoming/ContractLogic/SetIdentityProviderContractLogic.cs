using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Answers the pending provider step with the provider's name, as the legacy form does.
    /// </summary>
    public class SetIdentityProviderContractLogic : ContractLogicBase<SetIdentityProviderContract>
    {
        public SetIdentityProviderContractLogic(SetIdentityProviderContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            // The current step is read as a provider login action; the contract's name becomes the
            // selected provider. That is the same contract type the legacy form submits.
            var step = actionCenter.GetCurrentStep<IdentityProviderLoginAction>();
            step.SubmitResponse(new LiveIdentityProviderContract { SelectedProvider = Contract.Name });
        }
    }
}
