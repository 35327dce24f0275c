using Shared.Client.Logic.Components.Controller.Interfaces;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Resources;
using Shared.Http.Exceptions;
using Shared.Utility;

namespace Shared.Client.Logic.Components.Login.Handler
{
    /// <summary>
    /// Signs in through an external page: the controller redirects the sign-in, the page opens in
    /// the system browser and the step waits; Continue signs in again, and a controller that still
    /// redirects opens the page again. The service has no browser and never signs in here.
    /// </summary>
    public class SamlLoginHandler : ConnectLoginHandler<SamlLoginAction>
    {
        private readonly SamlProvider _provider;
        private readonly ISettingsManager _settingsManager;

        public SamlLoginHandler(IActionCenterProvider actionCenter, IControllerLoginApi controllerLoginApi, ISettingsManager settingsManager,
            LoginData loginData, SamlProvider provider) : base(actionCenter, controllerLoginApi, loginData)
        {
            _provider = provider;
            _settingsManager = settingsManager;
        }

        /// <summary>
        /// The step has nothing to fill in; the page tells the user what to enter.
        /// </summary>
        protected override void DefaultActionData(SamlLoginAction action)
        {
        }

        protected override string AutoLoginText(SamlLoginAction action)
        {
            return DisplayMessages.AutoLoginIdpStatusMessage;
        }

        /// <summary>
        /// The first sign-in needs nothing from the user, it brings the page to open, so it goes
        /// on at once wherever a browser can open it.
        /// </summary>
        protected override bool CanAutoLogin(bool allowAutoLogin)
        {
            return !_settingsManager.IsService;
        }

        protected override void RemoveErrorMessages(SamlLoginAction action)
        {
        }

        protected override void HandleInput(SamlLoginAction action)
        {
            var messages = new AuthenticationDisplayMessages(_provider.AuthenticationFailureMessage);
            if (Connect(action, () => ControllerLoginApi.Login(LoginData, messages)))
            {
                _settingsManager.SetSelectedProvider(_provider);
            }
        }

        protected override void HandleCancel(SamlLoginAction action)
        {
            Finish(LoginState.IdentityProvider);
        }

        protected override void ContinueElsewhere(SamlLoginAction action, HttpSeeOtherException e)
        {
            try
            {
                ProcessExecution.OpenUrl(_provider.SeeOtherLocation ?? e.Location);
            }
            catch (ErrorMessageException error)
            {
                ShowError(action, error.UiError);
            }

            RequestNewInput(action);
        }
    }
}
