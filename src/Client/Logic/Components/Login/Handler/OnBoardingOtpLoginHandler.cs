using Shared.Client.Logic.Components.Controller.Interfaces;
using Shared.Client.Logic.Components.Login.ProviderActions;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.IdentityProviders;
using Shared.Debug;

namespace Shared.Client.Logic.Components.Login.Handler
{
    /// <summary>
    /// Asks for the one-time password that on-boards the device (authenticator app, RADIUS
    /// challenge or a seed already enrolled). A cancel goes back to the step the on-boarding came
    /// from; once on-boarded and signed in, the provider is saved as a plain sign-in saves it.
    /// </summary>
    public class OnBoardingOtpLoginHandler : ConnectLoginHandler<OnBoardingOtpAction>
    {
        private readonly LoginState _previousState;

        public OnBoardingOtpLoginHandler(IActionCenterProvider actionCenter, IControllerLoginApi controllerLoginApi, ISettingsManager settingsManager,
            LoginData loginData, IdentityProvider identityProvider, LoginState previousState) : base(actionCenter, controllerLoginApi, loginData)
        {
            SettingsManager = settingsManager;
            IdentityProvider = identityProvider;
            _previousState = previousState;
        }

        protected ISettingsManager SettingsManager { get; }

        protected IdentityProvider IdentityProvider { get; }

        protected override void DefaultActionData(OnBoardingOtpAction action)
        {
            action.Otp = null;
            action.Seed = LoginData.OnBoardingOtpSeed;
        }

        protected override string AutoLoginText(OnBoardingOtpAction action)
        {
            return "";
        }

        protected override bool CanAutoLogin(bool allowAutoLogin)
        {
            return false;
        }

        protected override void RemoveErrorMessages(OnBoardingOtpAction action)
        {
        }

        protected override void HandleInput(OnBoardingOtpAction action)
        {
            Log.Info($"Sending the on-boarding one-time password for '{IdentityProvider.Name}'.");
            if (Connect(action, () => SendOnBoardingOtp(action.Otp)))
            {
                SettingsManager.SetSelectedProvider(IdentityProvider);
            }
        }

        protected override void HandleCancel(OnBoardingOtpAction action)
        {
            Finish(_previousState);
        }
    }
}
