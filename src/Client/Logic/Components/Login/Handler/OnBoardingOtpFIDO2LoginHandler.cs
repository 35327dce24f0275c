using Shared.Client.Logic.Components.Controller.Interfaces;
using Shared.Client.Logic.Components.Login.ProviderActions;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Resources;
using Shared.Debug;
using Shared.FIDO2;

namespace Shared.Client.Logic.Components.Login.Handler
{
    /// <summary>
    /// On-boards the device with its FIDO2 authenticator: the controller's challenge is answered
    /// by the authenticator at once and the answer sent as the one-time password. A cancel goes
    /// back.
    /// </summary>
    public class OnBoardingOtpFIDO2LoginHandler : ConnectLoginHandler<OnBoardingOtpAction>
    {
        private readonly IFIDO2Communication _fido2Communication;
        private readonly IdentityProvider _identityProvider;
        private readonly LoginState _previousState;

        public OnBoardingOtpFIDO2LoginHandler(IActionCenterProvider actionCenter, IControllerLoginApi controllerLoginApi, IFIDO2Communication fido2Communication,
            IdentityProvider identityProvider, LoginData loginData, LoginState previousState) : base(actionCenter, controllerLoginApi, loginData)
        {
            _fido2Communication = fido2Communication;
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
            Log.Info($"Answering the FIDO2 challenge of '{_identityProvider.Name}'.");
            Connect(action, () =>
            {
                var seed = (FIDO2Otp)LoginData.OnBoardingOtpSeed;
                SendOnBoardingOtp(_fido2Communication.Respond(seed.Challenge, seed.IsRegistrationFlow));
            });
        }

        protected override void HandleCancel(OnBoardingOtpAction action)
        {
            Finish(_previousState);
        }
    }
}
