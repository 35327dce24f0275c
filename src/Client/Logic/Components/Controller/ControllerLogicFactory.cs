using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Logic.Provider.Interfaces;

namespace Shared.Client.Logic.Components.Controller
{
    /// <summary>
    /// Builds each signed-in session's controller logic on the controller and provider the
    /// sign-in chose, with the process's one controller API, so the sign-in's connection is
    /// reused.
    /// </summary>
    public class ControllerLogicFactory
    {
        private readonly ISettingsManager _settingsManager;
        private readonly ControllerApi _controllerApi;
        private readonly ActionCenter _actionCenter;
        private readonly ProviderHandlerFactory _providerHandlerFactory;
        private readonly ITokenProvider _tokenProvider;
        private readonly ICertificateProvider _certificateProvider;

        public ControllerLogicFactory(ISettingsManager settingsManager, ControllerApi controllerApi, ActionCenter actionCenter,
            ProviderHandlerFactory providerHandlerFactory, ITokenProvider tokenProvider, ICertificateProvider certificateProvider)
        {
            _settingsManager = settingsManager;
            _controllerApi = controllerApi;
            _actionCenter = actionCenter;
            _providerHandlerFactory = providerHandlerFactory;
            _tokenProvider = tokenProvider;
            _certificateProvider = certificateProvider;
        }

        /// <summary>
        /// loginData supplies the sign-in's controller URL, provider and device info. IsService is
        /// read here, so a later change does not reach this session.
        /// </summary>
        public ControllerLogic Create(LoginData loginData)
        {
            // Only the three sign-in values vary between sessions. The API, action center and
            // providers are the same instances for every session built here.
            return new ControllerLogic(_settingsManager.IsService, loginData.ControllerUrl, loginData.IdentityProvider, _controllerApi,
                loginData.DeviceInfo, _actionCenter, _providerHandlerFactory, _tokenProvider, _certificateProvider);
        }
    }
}
