using System;
using System.Security.Cryptography.X509Certificates;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Tokens;
using Shared.Cryptography;
using Shared.Debug;
using Shared.Utility;

namespace Shared.Client.Logic.IdentityProviders.Handler
{
    /// <summary>
    /// Asks for new credentials while signed in, when the controller no longer accepts the old
    /// ones. The answers go into Provider, a copy of the provider given, so the caller decides
    /// when to take them over. A SAML provider's prompt only signs in again; SeeOther opens the
    /// page the controller redirected the renewal to.
    /// </summary>
    public class ProviderHandler
    {
        private readonly ActionCenter _actionCenter;
        private LoginAction _action;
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
        /// Shows the prompt of the provider's kind; onCompleted runs once the user has answered it.
        /// With keepUsername a credentials prompt starts with the current username.
        /// </summary>
        public void RenewToken(int timeLeft, Action onCompleted, bool keepUsername)
        {
            Log.Info($"Asking for new credentials for '{Provider.Name}'; {timeLeft} s left before the session ends.");
            _onCompleted = onCompleted;
            _action = CreateAction(keepUsername);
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

            if (_action is CredentialsLoginAction credentialsAction)
            {
                credentialsAction.CredentialsErrorMessage = errorMessage;
            }
            else
            {
                _action.ErrorMessage = errorMessage;
            }

            _action.Authenticating = false;
            _actionCenter.RequestNewInput(_action);
        }

        /// <summary>
        /// The controller redirected the renewal to an external page; a SAML prompt opens it.
        /// </summary>
        public void SeeOther(string location)
        {
            Provider.SeeOther(location);
            if (Provider is SamlProvider && _action != null)
            {
                try
                {
                    ProcessExecution.OpenUrl(location);
                }
                catch (ErrorMessageException e)
                {
                    _action.ErrorMessage = e.UiError.GlobalError;
                }
            }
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

        /// <summary>
        /// The prompt of the provider's kind. A certificate prompt offers the certificate in use
        /// first, so that an answer without a choice keeps it.
        /// </summary>
        private LoginAction CreateAction(bool keepUsername)
        {
            switch (Provider)
            {
                case CredentialProvider credentialProvider:
                    return new CredentialsLoginAction
                    {
                        Username = keepUsername ? credentialProvider.Credentials.Username : null,
                        RememberMe = credentialProvider.RememberMe,
                        CredentialStorageAvailable = true
                    };
                case CertificateIdentityProvider certificateProvider:
                    var certificates = new CertificateManager(nameof(StoreName.My)).FindAuthenticationCertificates();
                    if (certificateProvider.Certificate != null)
                    {
                        certificates.RemoveAll(certificate => certificate.Thumbprint == certificateProvider.Certificate.Thumbprint);
                        certificates.Insert(0, certificateProvider.Certificate);
                    }

                    return new CertificateLoginAction { Certificates = certificates };
                case SamlProvider _:
                    return new SamlLoginAction();
                default:
                    throw new InvalidOperationException($"Provider '{Provider.Name}' of type '{Provider.Type}' cannot be renewed.");
            }
        }

        private void HandleUserInput()
        {
            if (_action is CredentialsLoginAction credentialsAction)
            {
                var credentialProvider = (CredentialProvider)Provider;
                credentialProvider.Credentials = new Credentials(credentialsAction.Username, credentialsAction.Password);
                credentialProvider.SetRememberMe(credentialsAction.RememberMe);
            }
            else if (_action is CertificateLoginAction certificateAction)
            {
                ((CertificateIdentityProvider)Provider).Certificate = certificateAction.SelectedCertificate;
            }

            _actionCenter.RemoveRequest(_action, false);
            _onCompleted?.Invoke();
        }
    }
}
