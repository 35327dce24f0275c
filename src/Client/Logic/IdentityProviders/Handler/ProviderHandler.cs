using System;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Tokens;
using Shared.Debug;

namespace Shared.Client.Logic.IdentityProviders.Handler
{
    /// <summary>
    /// Asks for new credentials while signed in, when the controller no longer accepts the old
    /// ones. The answers go into Provider, a copy of the provider given, so the caller decides
    /// when to take them over. Only credential providers can be renewed here.
    /// </summary>
    public class ProviderHandler
    {
        private readonly ActionCenter _actionCenter;
        private CredentialsLoginAction _action;
        private Action _onCompleted;

        public ProviderHandler(ActionCenter actionCenter, IdentityProvider provider)
        {
            _actionCenter = actionCenter;
            Provider = IdentityProvider.CreateDefaultProviderFromType(provider.Name, provider.DisplayName, provider.IsDefault, provider.Type,
                provider.RedirectUrl, provider.Id);
            Provider.CopySettings(provider);
        }

        public IdentityProvider Provider { get; }

        /// <summary>
        /// Shows the credentials prompt; onCompleted runs once the user has answered it. With
        /// keepUsername the prompt starts with the current username.
        /// </summary>
        public void RenewToken(int timeLeft, Action onCompleted, bool keepUsername)
        {
            if (!(Provider is CredentialProvider credentialProvider))
            {
                throw new InvalidOperationException($"Provider '{Provider.Name}' of type '{Provider.Type}' cannot be renewed.");
            }

            Log.Info($"Asking for new credentials for '{Provider.Name}'; {timeLeft} s left before the session ends.");
            _onCompleted = onCompleted;
            _action = new CredentialsLoginAction
            {
                Username = keepUsername ? credentialProvider.Credentials.Username : null,
                RememberMe = credentialProvider.RememberMe,
                CredentialStorageAvailable = true
            };
            _action.OnUserInput += HandleUserInput;
            _action.OnCancel += CleanUp;
            _actionCenter.RequestNewInput(_action);
        }

        /// <summary>
        /// Shows the error with the prompt again; does nothing when no prompt was started.
        /// </summary>
        public void DisplayErrorMessage(ErrorMessage errorMessage)
        {
            if (_action == null)
            {
                return;
            }

            _action.CredentialsErrorMessage = errorMessage;
            _action.Authenticating = false;
            _actionCenter.RequestNewInput(_action);
        }

        /// <summary>
        /// Withdraws the prompt.
        /// </summary>
        public void CleanUp()
        {
            if (_action == null)
            {
                return;
            }

            _action.OnUserInput -= HandleUserInput;
            _action.OnCancel -= CleanUp;
            _actionCenter.RemoveRequest(_action, false);
            _action = null;
        }

        private void HandleUserInput()
        {
            var credentialProvider = (CredentialProvider)Provider;
            credentialProvider.Credentials = new Credentials(_action.Username, _action.Password);
            credentialProvider.SetRememberMe(_action.RememberMe);
            _actionCenter.RemoveRequest(_action, false);
            _onCompleted?.Invoke();
        }
    }
}
