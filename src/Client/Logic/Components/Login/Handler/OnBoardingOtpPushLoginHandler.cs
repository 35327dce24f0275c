using Shared.Client.Logic.Components.Controller.Interfaces;
using Shared.Client.Logic.Components.Login.ProviderActions;
using Shared.Client.Resources;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.IdentityProviders;
using Shared.Debug;

namespace Shared.Client.Logic.Components.Login.Handler
{
    /// <summary>
    /// On-boards the device with a push to the user's phone: the request goes out at once and
    /// waits for the user's approval there (with the sign-in password in place of a one-time
    /// password when the controller asks for it). A cancel drops the answer and goes back.
    /// </summary>
    public class OnBoardingOtpPushLoginHandler : ConnectLoginHandler<OnBoardingOtpAction>
    {
        private readonly IdentityProvider _identityProvider;
        private readonly LoginState _previousState;

        public OnBoardingOtpPushLoginHandler(IActionCenterProvider actionCenter, IControllerLoginApi controllerLoginApi, IdentityProvider identityProvider,
            LoginData loginData, LoginState previousState) : base(actionCenter, controllerLoginApi, loginData)
        {
            _identityProvider = identityProvider;
            _previousState = previousState;
        }

        protected override void DefaultActionData(OnBoardingOtpAction action)
        {
            action.Otp = null;
        }

        protected override string AutoLoginText(OnBoardingOtpAction action)
        {
            return DisplayMessages.AutoLoginIdpStatusMessage;
        }

        protected override bool CanAutoLogin(bool allowAutoLogin)
        {
            return true;
        }

        protected override void RemoveErrorMessages(OnBoardingOtpAction action)
        {
        }

        protected override void HandleInput(OnBoardingOtpAction action)
        {
            Log.Info($"Waiting for the push approval of '{_identityProvider.Name}'.");
            Connect(action, () => SendOnBoardingOtp(action.Otp));
        }

        protected override void HandleCancel(OnBoardingOtpAction action)
        {
            Finish(_previousState);
        }
    }
}
