using Shared.Client.App.Configuration;
using Shared.Client.DeviceClaims;
using Shared.Client.DeviceClaims.Implementations;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.AutoUpdate;
using Shared.Client.Logic.Components.ClientApps;
using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Factory;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.Login.Handler.Factory;
using Shared.Client.Logic.Components.Sites;
using Shared.Client.Logic.Components.TunDriver;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.UserAction;
using Shared.Client.Logic.Components.UserApproval;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Logic.Provider;
using Shared.FIDO2;
using Shared.Proxy;

namespace Shared.Client.Logic
{
    /// <summary>
    /// Joins the business logic from the platform's pieces and the client's own components, with
    /// one token store, certificate provider, device-claims handler and controller API shared by
    /// everything it builds. Device claims use the default on-demand claims and no device
    /// scripts. The tunnel device is the process's only one.
    /// </summary>
    public class LogicFactory
    {
        private readonly AppConfiguration _appConfiguration;
        private readonly ActionCenter _actionCenter;
        private readonly ISystemInformationProvider _systemInformationProvider;
        private readonly IVersionUpdateLogic _versionUpdateLogic;
        private readonly IAppLauncher _appLauncher;
        private readonly IFIDO2Communication _fido2Communication;
        private readonly ITunDevice _tunDevice;
        private readonly bool _userApprovalRequired;

        public LogicFactory(AppConfiguration appConfiguration, ActionCenter actionCenter, ISystemInformationProvider systemInformationProvider,
            IVersionUpdateLogic versionUpdateLogic, IAppLauncher appLauncher, IFIDO2Communication fido2Communication, ITunDevice tunDevice,
            bool userApprovalRequired)
        {
            _appConfiguration = appConfiguration;
            _actionCenter = actionCenter;
            _systemInformationProvider = systemInformationProvider;
            _versionUpdateLogic = versionUpdateLogic;
            _appLauncher = appLauncher;
            _fido2Communication = fido2Communication;
            _tunDevice = tunDevice;
            _userApprovalRequired = userApprovalRequired;
        }

        /// <summary>
        /// With waitForReady false the business logic signs in at once.
        /// </summary>
        public BusinessLogic CreateBusinessLogic(bool waitForReady)
        {
            var settingsManager = _appConfiguration.SettingsManager;
            var secureStorage = _appConfiguration.SecureStorage;
            // This single instance is handed to the certificate provider, controller API, login
            // API, controller logic, sites, site status and the business logic itself. A second
            // instance would split the session's tokens between components.
            var tokenProvider = new TokenProvider();
            var certificateProvider = new CertificateProvider(secureStorage, tokenProvider);
            // The same claims handler serves the controller API, sites and site status, so all of
            // them send the same device claims.
            var untrustedClaimsHandler = new UntrustedClaimsHandler(_systemInformationProvider, new DefaultOnDemandClaimProvider(),
                new NullDeviceScriptHandler());
            // The connection timeout is read once here; later changes to the settings do not reach
            // this controller API.
            var controllerApi = new ControllerApi(secureStorage, certificateProvider, tokenProvider, untrustedClaimsHandler,
                settingsManager.TimeoutSettings.ConnectionTimeout);
            var controllerLoginApi = new ControllerLoginApi(controllerApi, certificateProvider, secureStorage, tokenProvider);
            // Shared by login and controller logic so both resolve identity providers through one
            // factory.
            var providerHandlerFactory = new ProviderHandlerFactory();
            var loginHandlerFactory = new LoginHandlerFactory(providerHandlerFactory, settingsManager, secureStorage, _actionCenter,
                controllerLoginApi, _fido2Communication);

            // Arguments go in the order of the BusinessLogic constructor; waitForReady is passed
            // through unchanged.
            return new BusinessLogic(
                new LoginLogicFactory(loginHandlerFactory, _actionCenter),
                new TunDriverLogicFactory(_tunDevice),
                new UserActionLogicFactory(_actionCenter, controllerApi),
                new ControllerLogicFactory(settingsManager, controllerApi, _actionCenter, providerHandlerFactory, tokenProvider, certificateProvider),
                new SitesLogicFactory(new TunDriverTextCommunicationFactory(_tunDevice), settingsManager.TimeoutSettings, tokenProvider,
                    untrustedClaimsHandler, certificateProvider),
                new SiteStatusProviderFactory(tokenProvider, certificateProvider, controllerApi, untrustedClaimsHandler),
                new ClientIdleLogicFactory(controllerApi, _systemInformationProvider),
                new ClientAppsFactory(_actionCenter, _appLauncher),
                _appConfiguration,
                new UserApprovalLogic(_actionCenter, _userApprovalRequired),
                _versionUpdateLogic,
                tokenProvider,
                _actionCenter,
                certificateProvider,
                _systemInformationProvider,
                waitForReady);
        }
    }
}
