/*
 * Turns the first pending sign-in step into the login screen. GetContract takes the step's legacy
 * form under an action-center id, then adds a step name, the step's error message and any
 * one-time-password seed.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.App.Connection.LiveApps.Empower.View.Data;
using Shared.Client.Logic.Components.Login.ProviderActions;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;

namespace Shared.Client.App.Connection.LiveApps.Empower.View
{
    /// <summary>
    /// Builds the sign-in screen from the pending step. A step with neither a legacy form nor a
    /// name here is shown with no step name.
    /// </summary>
    public class LoginView
    {
        private readonly EmpowerActionCenter _actionCenter;

        public LoginView(EmpowerActionCenter actionCenter)
        {
            _actionCenter = actionCenter;
        }

        public object GetContract(IViewAction viewAction)
        {
            var action = viewAction as IAction;
            // Getting the id registers the step, so a later command can find it by the id the task
            // carries. With a null step, task stays null.
            var task = action?.CreateContract(_actionCenter.GetId(action));
            // Only an onboarding OTP step whose seed is a SecretOtp fills these three fields;
            // otherwise they stay null and are left out when serialised.
            var seed = (viewAction as OnBoardingOtpAction)?.Seed as SecretOtp;
            return new LoginViewContract
            {
                View = "login",
                Step = GetStep(viewAction) ?? task?.Type,
                ErrorMessage = (viewAction as ProviderAction)?.ErrorMessage?.Message,
                Task = task,
                Secret = seed?.Secret,
                Barcode = seed?.Barcode,
                OtpAuthUrl = seed?.OtpAuthUrl
            };
        }

        /// <summary>
        /// Names the steps the legacy interface has no form for.
        /// </summary>
        private static string GetStep(IViewAction viewAction)
        {
            // A name from here takes the place of the task's Type, so a SAML step is always sent
            // as "saml".
            switch (viewAction)
            {
                case SetDisplayNameAction _:
                    return "displayName";
                case TrustCertificateAction _:
                    return "trustCertificate";
                case OnBoardingOtpAction _:
                    return "mfaCode";
                case SamlLoginAction _:
                    return "saml";
                default:
                    return null;
            }
        }
    }
}
