using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Shared.Client.Logic.Components.Controller.Interfaces;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Resources;
using Shared.Cryptography;

namespace Shared.Client.Logic.Components.Login.Handler
{
    /// <summary>
    /// Signs in with a certificate chosen from the user's authentication certificates (the
    /// service offers its configured one instead). The choice is asked for each time; the
    /// provider is saved once the controller accepted it.
    /// </summary>
    public class CertificateLoginHandler : ConnectLoginHandler<CertificateLoginAction>
    {
        private readonly CertificateIdentityProvider _provider;
        private readonly ISettingsManager _settingsManager;

        public CertificateLoginHandler(IActionCenterProvider actionCenter, IControllerLoginApi controllerLoginApi, ISettingsManager settingsManager,
            LoginData loginData, CertificateIdentityProvider provider) : base(actionCenter, controllerLoginApi, loginData)
        {
            _provider = provider;
            _settingsManager = settingsManager;
        }

        /// <summary>
        /// Preselects the certificate chosen before, when it is still offered. The service offers
        /// none of the user's: it signs in only with the configured one that ServiceResponse sets.
        /// </summary>
        protected override void DefaultActionData(CertificateLoginAction action)
        {
            action.Certificates = _settingsManager.IsService
                ? new List<X509Certificate2>()
                : new CertificateManager(nameof(StoreName.My)).FindAuthenticationCertificates();
            var chosen = action.Certificates.FindIndex(certificate => certificate.Thumbprint == _provider.Certificate?.Thumbprint);
            action.SelectedCertificateIndex = Math.Max(chosen, 0);
        }

        protected override string AutoLoginText(CertificateLoginAction action)
        {
            return DisplayMessages.AutoLoginIdpStatusMessage;
        }

        protected override bool CanAutoLogin(bool allowAutoLogin)
        {
            return false;
        }

        protected override void RemoveErrorMessages(CertificateLoginAction action)
        {
        }

        /// <summary>
        /// No certificate at the index leaves the provider without one, which the sign-in reports
        /// as its error.
        /// </summary>
        protected override void HandleInput(CertificateLoginAction action)
        {
            _provider.Certificate = action.SelectedCertificate;

            var messages = new AuthenticationDisplayMessages(_provider.AuthenticationFailureMessage);
            if (Connect(action, () => ControllerLoginApi.Login(LoginData, messages)))
            {
                _settingsManager.SetSelectedProvider(_provider);
            }
        }

        protected override void HandleCancel(CertificateLoginAction action)
        {
            Finish(LoginState.IdentityProvider);
        }
    }
}
