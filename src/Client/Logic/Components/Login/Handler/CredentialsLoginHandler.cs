using Shared.Client.Logic.Components.Controller.Interfaces;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Resources;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Components.Login.Handler
{
    /// <summary>
    /// Signs in with a username and password. Remembered credentials sign in without asking when
    /// the previous step allows it; the provider is saved (with its credentials when remembered)
    /// only after the controller accepted them.
    /// </summary>
    public class CredentialsLoginHandler : ConnectLoginHandler<CredentialsLoginAction>
    {
        private readonly CredentialProvider _provider;
        private readonly ISettingsManager _settingsManager;

        public CredentialsLoginHandler(IActionCenterProvider actionCenter, IControllerLoginApi controllerLoginApi, ISettingsManager settingsManager,
            LoginData loginData, CredentialProvider provider) : base(actionCenter, controllerLoginApi, loginData)
        {
            _provider = provider;
            _settingsManager = settingsManager;
        }

        protected override void DefaultActionData(CredentialsLoginAction action)
        {
            action.Username = _provider.Credentials.Username;
            action.Password = _provider.Credentials.Password;
            action.RememberMe = _provider.RememberMe;
            // Always true for a credentials sign-in, whatever was remembered.
            action.CredentialStorageAvailable = true;
        }

        protected override string AutoLoginText(CredentialsLoginAction action)
        {
            return DisplayMessages.AutoLoginIdpStatusMessage;
        }

        protected override bool CanAutoLogin(bool allowAutoLogin)
        {
            // Both a remembered username and a remembered password are needed; if either is empty,
            // the user is asked.
            return allowAutoLogin && !string.IsNullOrEmpty(_provider.Credentials.Username) &&
                   !string.IsNullOrEmpty(_provider.Credentials.Password);
        }

        protected override void RemoveErrorMessages(CredentialsLoginAction action)
        {
            // Only the message beside the credentials is cleared here.
            action.CredentialsErrorMessage = null;
        }

        protected override void HandleInput(CredentialsLoginAction action)
        {
            // The typed input is stored on the provider before connecting, so the login and the
            // later save both use it.
            _provider.Credentials = new Credentials(action.Username, action.Password);
            _provider.SetRememberMe(action.RememberMe);

            var messages = new AuthenticationDisplayMessages(_provider.AuthenticationFailureMessage);
            // The provider is saved only when Connect reports success, so rejected credentials
            // never become the selected provider.
            if (Connect(action, () => ControllerLoginApi.Login(LoginData, messages)))
            {
                _settingsManager.SetSelectedProvider(_provider);
            }
        }

        protected override void HandleCancel(CredentialsLoginAction action)
        {
            // Cancel returns to the provider choice.
            Finish(LoginState.IdentityProvider);
        }

        /// <summary>
        /// The controller's own message, when there is one, goes beside the credentials.
        /// </summary>
        protected override void ShowError(CredentialsLoginAction action, UiError error)
        {
            // Either message may be null, which leaves that place empty.
            action.ErrorMessage = error.GlobalError;
            action.CredentialsErrorMessage = error.LocalError;
        }
    }
}
