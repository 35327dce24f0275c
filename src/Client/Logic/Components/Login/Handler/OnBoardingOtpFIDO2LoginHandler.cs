using Shared.Client.Logic.Components.Controller.Interfaces;
using Shared.Client.Logic.Components.Login.ProviderActions;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.IdentityProviders;
using Shared.Debug;
using Shared.FIDO2;

namespace Shared.Client.Logic.Components.Login.Handler
{
    /// <summary>
    /// On-boards the device with its FIDO2 authenticator: the controller's challenge is answered
    /// by the authenticator at once and the answer sent as the one-time password, without asking,
    /// as for a push. A cancel goes back.
    /// </summary>
    public class OnBoardingOtpFIDO2LoginHandler : OnBoardingOtpPushLoginHandler
    {
        private readonly IFIDO2Communication _fido2Communication;

        public OnBoardingOtpFIDO2LoginHandler(IActionCenterProvider actionCenter, IControllerLoginApi controllerLoginApi, ISettingsManager settingsManager,
            IFIDO2Communication fido2Communication, IdentityProvider identityProvider, LoginData loginData, LoginState previousState)
            : base(actionCenter, controllerLoginApi, settingsManager, identityProvider, loginData, previousState)
        {
            _fido2Communication = fido2Communication;
        }

        protected override void HandleInput(OnBoardingOtpAction action)
        {
            Log.Info($"Answering the FIDO2 challenge of '{IdentityProvider.Name}'.");
            if (Connect(action, () =>
                {
                    var seed = (FIDO2Otp)LoginData.OnBoardingOtpSeed;
                    SendOnBoardingOtp(_fido2Communication.Respond(seed.Challenge, seed.IsRegistrationFlow));
                }))
            {
                SettingsManager.SetSelectedProvider(IdentityProvider);
            }
        }
    }
}
