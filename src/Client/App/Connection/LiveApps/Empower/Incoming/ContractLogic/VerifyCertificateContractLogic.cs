using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Trusts the controller's CA certificate of the pending step and submits it.
    /// </summary>
    public class VerifyCertificateContractLogic : ContractLogicBase<VerifyCertificateContract>
    {
        public VerifyCertificateContractLogic(VerifyCertificateContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            var step = actionCenter.GetCurrentStep<TrustCertificateAction>();
            // The contract carries no choice, so this always accepts. Acceptance is set on the
            // step before Submit sends it.
            step.Accepted = true;
            step.Submit();
        }
    }
}
