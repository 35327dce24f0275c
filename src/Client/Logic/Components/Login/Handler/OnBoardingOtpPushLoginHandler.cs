using Shared.Client.Logic.Components.Controller.Interfaces;
using Shared.Client.Logic.Components.Login.ProviderActions;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Resources;

namespace Shared.Client.Logic.Components.Login.Handler
{
    /// <summary>
    /// On-boards the device with a push to the user's phone: the request goes out at once and
    /// waits for the user's approval there (with the sign-in password in place of a one-time
    /// password when the controller asks for it). A cancel drops the answer and goes back.
    /// </summary>
    public class OnBoardingOtpPushLoginHandler : OnBoardingOtpLoginHandler
    {
        public OnBoardingOtpPushLoginHandler(IActionCenterProvider actionCenter, IControllerLoginApi controllerLoginApi, ISettingsManager settingsManager,
            IdentityProvider identityProvider, LoginData loginData, LoginState previousState)
            : base(actionCenter, controllerLoginApi, settingsManager, loginData, identityProvider, previousState)
        {
        }

        protected override string AutoLoginText(OnBoardingOtpAction action)
        {
            return DisplayMessages.AutoLoginIdpStatusMessage;
        }

        protected override bool CanAutoLogin(bool allowAutoLogin)
        {
            return true;
        }
    }
}
