using System;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Answers the pending certificate step with the offered certificate that has the thumbprint;
    /// any other step, or a thumbprint not offered, is refused.
    /// </summary>
    public class LoginCertificateContractLogic : ContractLogicBase<LoginCertificateContract>
    {
        public LoginCertificateContractLogic(LoginCertificateContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            var step = actionCenter.GetCurrentStep<LoginAction>();
            // The step builds its own contract, so the answer carries the certificates the step
            // offered, not ones the sender lists.
            if (!(step.CreateContract(actionCenter.GetId(step)) is LiveCertificateContract contract))
            {
                throw new InvalidOperationException("No certificate step is pending.");
            }

            // Needs an exact string match; a step that offers no certificates counts as an empty
            // list.
            var index = Array.IndexOf(contract.Certificates ?? new string[0], Contract.Thumbprint);
            if (index < 0)
            {
                throw new InvalidOperationException("The certificate is not offered.");
            }

            // Only the position goes back: a thumbprint second in the list gives index 1.
            contract.SelectedCertificateIndex = index;
            step.SubmitResponse(contract);
        }
    }
}
