using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Debug;

namespace Shared.Client.Logic.Components.Login.Handler
{
    /// <summary>
    /// Wizard step that asks the user to trust the controller's CA (LoginData.NewCertificate).
    /// It is trusted only on an accepting answer; any other answer checks again whether the CA
    /// was stored meanwhile (e.g. from the service configuration). It never asks on its own.
    /// </summary>
    public class TrustCertificateLoginHandler : LoginHandler<TrustCertificateAction>
    {
        private readonly ISecureStorage _secureStorage;
        private readonly LoginData _loginData;

        public TrustCertificateLoginHandler(IActionCenterProvider actionCenter, ISecureStorage secureStorage, LoginData loginData) : base(actionCenter)
        {
            _secureStorage = secureStorage;
            _loginData = loginData;
        }

        /// <summary>
        /// FingerprintSha256: the SHA-256 of the certificate's DER bytes as upper-case hex without
        /// separators.
        /// </summary>
        public static string RetrieveCertificateInfo(string pem, CertificateInfoType type)
        {
            using (var certificate = X509Certificate2.CreateFromPem(pem))
            {
                switch (type)
                {
                    case CertificateInfoType.FingerprintSha256:
                        return certificate.GetCertHashString(HashAlgorithmName.SHA256);
                    default:
                        throw new ArgumentOutOfRangeException(nameof(type), type, null);
                }
            }
        }

        protected override void DefaultActionData(TrustCertificateAction action)
        {
            action.Accepted = false;
        }

        protected override string AutoLoginText(TrustCertificateAction action)
        {
            return "";
        }

        protected override bool CanAutoLogin(bool allowAutoLogin)
        {
            return false;
        }

        protected override void RemoveErrorMessages(TrustCertificateAction action)
        {
        }

        protected override void HandleInput(TrustCertificateAction action)
        {
            var host = _loginData.ControllerUrl.Url.Host;
            if (action.Accepted)
            {
                Log.Info($"The user trusts the CA certificate of '{host}'.");
                _secureStorage.StoreCaCertificate(host, _loginData.NewCertificate);
            }
            else if (!_secureStorage.VerifyCertificate(_loginData.NewCertificate))
            {
                RequestNewInput(action);
                return;
            }

            _loginData.NewCertificate = null;
            Finish(LoginState.IdentityProvider);
        }

        protected override void HandleCancel(TrustCertificateAction action)
        {
            Finish(LoginState.ControllerUrl);
        }
    }
}
