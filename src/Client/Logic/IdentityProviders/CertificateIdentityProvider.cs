using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.Login.Handler;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Resources;
using Shared.Cryptography;
using Shared.Debug;

namespace Shared.Client.Logic.IdentityProviders
{
    /// <summary>
    /// A provider that signs in with a client certificate and its private key (type
    /// "certificate"); the user is the one the certificate names. The chosen certificate is kept
    /// in memory only, so after a restart it is chosen again.
    /// </summary>
    public class CertificateIdentityProvider : IdentityProvider
    {
        public const string ProviderType = "certificate";

        public CertificateIdentityProvider(string name, string displayName, bool isDefault, string type, string redirectUrl, Guid? id)
            : base(name, displayName, isDefault, type, redirectUrl, id)
        {
        }

        /// <summary>
        /// The chosen certificate with its private key; null until one is chosen.
        /// </summary>
        public X509Certificate2 Certificate { get; set; }

        public override string AuthenticationFailureMessage => DisplayMessages.CertificateFailed;

        /// <summary>
        /// The chosen certificate signs again without the user.
        /// </summary>
        public override bool RequireUiAction()
        {
            return false;
        }

        public override void CopySettings(IdentityProvider other)
        {
            if (other is CertificateIdentityProvider certificateProvider)
            {
                Certificate = certificateProvider.Certificate;
            }
        }

        /// <summary>
        /// The certificate stays, so that the next renewal can sign with it.
        /// </summary>
        public override void DiscardToken()
        {
        }

        /// <summary>
        /// A certificate sign-in has no external page to go to, so the redirect is only logged.
        /// </summary>
        public override void SeeOther(string location)
        {
            Log.Warn($"Provider '{Name}' signs in with a certificate but the controller redirected it to '{location}'.");
        }

        public override string CreateDistinguishedOnBoardingCookieKey()
        {
            var user = Certificate?.GetNameInfo(X509NameType.UpnName, false);
            return string.IsNullOrEmpty(user) ? null : $"{Name}-{user}";
        }

        /// <summary>
        /// What is signed is the plainest data both sides know from the request: its device id,
        /// signed as UTF-8 (the stand-in controller checks the same).
        /// </summary>
        public override LoginContract CreateAuthenticationContract(DeviceInfo deviceInfo)
        {
            if (Certificate == null)
            {
                throw new CryptographicException("No certificate is chosen.");
            }

            var signature = CertificateManager.SignDataSHA512RSA(Certificate, Encoding.UTF8.GetBytes(deviceInfo.DeviceId ?? string.Empty), out _);
            if (signature == null)
            {
                throw new CryptographicException($"The certificate '{Certificate.Subject}' cannot sign.");
            }

            return new LoginContract
            {
                ProviderName = Name,
                DeviceId = deviceInfo.DeviceId,
                Hostname = deviceInfo.MachineName,
                Platform = deviceInfo.Platform,
                SignedData = new SignedData
                {
                    Certificate = Convert.ToBase64String(CertificateManager.ExtractDer(Certificate)),
                    Signature = Convert.ToBase64String(signature)
                }
            };
        }

        public override ILoginHandler CreateLoginHandler(ActionCenter actionCenter, ControllerLoginApi controllerLoginApi,
            ProviderHandlerFactory providerHandlerFactory, ISettingsManager settingsManager, ISecureStorage secureStorage, LoginData loginData)
        {
            return new CertificateLoginHandler(actionCenter, controllerLoginApi, settingsManager, loginData, this);
        }
    }
}
