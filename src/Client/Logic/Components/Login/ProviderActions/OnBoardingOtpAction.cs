using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Service.Exceptions;

namespace Shared.Client.Logic.Components.Login.ProviderActions
{
    /// <summary>
    /// Asks for the one-time password of the second factor at on-boarding. It lives in this
    /// namespace because the login-step factory names it ProviderActions.OnBoardingOtpAction. The
    /// legacy interface has no form for it, and the service cannot answer it.
    /// </summary>
    public class OnBoardingOtpAction : LoginAction
    {
        public string Otp { get; set; }

        /// <summary>
        /// What the controller gave to on-board with, shown with the step.
        /// </summary>
        public IOtpSeed Seed { get; set; }

        /// <summary>
        /// The refusal is also the step's error, so that the service's retry starts the step afresh
        /// instead of submitting it without a code.
        /// </summary>
        public override void ServiceResponse(IConfiguratorManager configuratorManager)
        {
            const string message = "On-boarding with a one-time password needs a user.";
            ErrorMessage = new ErrorMessage(message);
            throw new OnboardingProviderNotSupportedException(message);
        }
    }
}
