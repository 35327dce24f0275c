/*
 * Builds the login handler for each login step from one set of shared services supplied at
 * construction: the action center, controller login API, settings, secure storage, provider
 * handler factory and FIDO2 communication. Most methods construct a concrete handler directly,
 * passing the subset of services it needs plus the caller's login data. CreateFromProvider instead
 * lets the identity provider in the login data build its own handler.
 */
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Controller.Interfaces;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Logic.IdentityProviders.Types;
using Shared.FIDO2;
using Shared.Client.Logic.Components.Files;



namespace Shared.Client.Logic.Components.Login.Handler.Factory
{
    public class LoginHandlerFactory
    {
        private readonly ProviderHandlerFactory _providerHandlerFactory;
        private readonly ISettingsManager _settingsManager;
        private readonly ISecureStorage _secureStorage;
        private readonly ActionCenter _actionCenter;
        private readonly ControllerLoginApi _controllerLoginApi;
        private readonly IFIDO2Communication _fido2Communication;

        public LoginHandlerFactory(ProviderHandlerFactory providerHandlerFactory, ISettingsManager settingsManager, ISecureStorage secureStorage, ActionCenter actionCenter, ControllerLoginApi controllerLoginApi, IFIDO2Communication fido2Communication)
        {
            _providerHandlerFactory = providerHandlerFactory;
            _settingsManager = settingsManager;
            _secureStorage = secureStorage;
            _actionCenter = actionCenter;
            _controllerLoginApi = controllerLoginApi;
            _fido2Communication = fido2Communication;
        }

        /// <summary>
        /// The identity provider chooses the handler type; this factory only supplies the services,
        /// and the FIDO2 communication is not among them.
        /// </summary>
        public ILoginHandler CreateFromProvider(LoginData loginData) => loginData.IdentityProvider.CreateLoginHandler(_actionCenter, _controllerLoginApi,  _providerHandlerFactory, _settingsManager, _secureStorage, loginData);

        public DisplayNameLoginHandler CreateDisplayNameHandler() => new DisplayNameLoginHandler(_actionCenter, _settingsManager);

        public ControllerUrlLoginHandler CreateControllerUrlLoginHandler(string providedControllerUrl, LoginData loginData) => new ControllerUrlLoginHandler(
            _actionCenter, 
            _controllerLoginApi, 
            _settingsManager,
            _secureStorage, 
            loginData, 
            providedControllerUrl);

        public TrustCertificateLoginHandler CreateTrustCertificateLoginHandler(LoginData loginData) => new TrustCertificateLoginHandler(_actionCenter, _secureStorage, loginData);

        public IdentityProviderLoginHandler CreateIdentityProviderLoginHandler(LoginData loginData) => new IdentityProviderLoginHandler(_actionCenter, _controllerLoginApi, _settingsManager, loginData);

        /// <summary>
        /// Picks the on-boarding OTP handler by the runtime type of the OTP seed, checking PushOtp
        /// first and then FIDO2Otp; any other seed, null included, gets the plain OTP handler. Only
        /// the FIDO2 variant receives the FIDO2 communication service, and all three variants
        /// receive the previous login state.
        /// </summary>
        public ConnectLoginHandler<ProviderActions.OnBoardingOtpAction> CreateOnBoardingOtpLoginHandler(LoginData loginData, LoginState previousState)
        {
            var identityProvider = loginData.IdentityProvider;
            
            if (loginData.OnBoardingOtpSeed is PushOtp)
            {
                return new OnBoardingOtpPushLoginHandler(_actionCenter, _controllerLoginApi, _settingsManager, identityProvider, loginData, previousState);
            }

            if (loginData.OnBoardingOtpSeed is FIDO2Otp)
            {
                return new OnBoardingOtpFIDO2LoginHandler(_actionCenter, _controllerLoginApi, _settingsManager, _fido2Communication, identityProvider, loginData, previousState);
            }
            
            // This constructor takes the login data before the identity provider, the reverse of
            // the order used by the other two variants.
            return new OnBoardingOtpLoginHandler(_actionCenter, _controllerLoginApi, _settingsManager, loginData, identityProvider, previousState);
        }
    }
}
