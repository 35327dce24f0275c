// Stand-in hosts (not the product's servers): the stand-in controller's certificate and SAML
// identity providers, beside its password provider "local".
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Controller.Contracts.Error;
using Shared.Client.Logic.IdentityProviders;
using StandIn.Hosts.Contracts;

namespace StandIn.Hosts
{
    /// <summary>
    /// "certificate" takes a sign-in whose signed data holds a certificate this CA issued and its
    /// key's RSA SHA-512 PKCS#1 signature over the request's UTF-8 device id (what the client
    /// signs); the user is the certificate's UPN. "saml" answers a sign-in with 303 to its page
    /// /saml/&lt;device id&gt;; a GET of that page signs that device in as the configured user,
    /// so its next sign-in gets a claims token, once per GET.
    /// </summary>
    internal class StandInSignInProviders
    {
        public const string CertificateProviderName = "certificate";
        public const string SamlProviderName = "saml";
        private const string SamlPage = "/saml/";

        private readonly StandInAuthority _authority;
        private readonly string _username;
        private readonly string _password;
        private readonly Func<int> _port;
        private readonly Func<string, string, (int Status, object Body)> _claimsToken;
        private readonly HashSet<string> _samlSignedIn = new HashSet<string>();

        /// <summary>
        /// claimsToken makes the reply with a claims token for a distinguished name and user.
        /// </summary>
        public StandInSignInProviders(StandInAuthority authority, string username, string password, Func<int> port,
            Func<string, string, (int Status, object Body)> claimsToken)
        {
            _authority = authority;
            _username = username;
            _password = password;
            _port = port;
            _claimsToken = claimsToken;
        }

        public List<ProviderNameObject> Providers => new List<ProviderNameObject>
        {
            new ProviderNameObject { Name = CertificateProviderName, DisplayName = "Certificate", Type = CertificateIdentityProvider.ProviderType },
            new ProviderNameObject { Name = SamlProviderName, DisplayName = "SAML", Type = SamlProvider.ProviderType }
        };

        public bool Serves(string providerName)
        {
            return providerName == CertificateProviderName || providerName == SamlProviderName;
        }

        /// <summary>
        /// A PKCS#12 file, protected with the configured password, of a certificate for the
        /// configured user that the certificate provider takes.
        /// </summary>
        public byte[] CreateUserCertificate()
        {
            using (var certificate = _authority.IssueUserCertificate(_username))
            {
                return certificate.Export(X509ContentType.Pkcs12, _password);
            }
        }

        /// <summary>
        /// The reply to a sign-in with one of these providers.
        /// </summary>
        public (int Status, object Body) Authenticate(LoginContract login)
        {
            return login.ProviderName == CertificateProviderName ? AuthenticateWithCertificate(login) : AuthenticateWithSaml(login);
        }

        /// <summary>
        /// The reply to GET /identity-providers/&lt;name&gt; of these providers or to a GET of the
        /// SAML page; null for any other request.
        /// </summary>
        public (int Status, object Body)? Handle(RestRequest request)
        {
            if (request.Method != "GET")
            {
                return null;
            }

            foreach (var provider in Providers)
            {
                if (request.Path == "/identity-providers/" + provider.Name)
                {
                    return (200, provider);
                }
            }

            if (!request.Path.StartsWith(SamlPage, StringComparison.Ordinal) || request.Path.Length == SamlPage.Length)
            {
                return null;
            }

            lock (_samlSignedIn)
            {
                _samlSignedIn.Add(request.Path.Substring(SamlPage.Length));
            }

            return (200, new RestErrorContract { Message = $"Signed in as '{_username}'. Go back to the client and continue." });
        }

        private (int Status, object Body) AuthenticateWithCertificate(LoginContract login)
        {
            try
            {
                using (var certificate = X509CertificateLoader.LoadCertificate(Convert.FromBase64String(login.SignedData?.Certificate ?? string.Empty)))
                using (var key = certificate.GetRSAPublicKey())
                {
                    var user = certificate.GetNameInfo(X509NameType.UpnName, false);
                    if (_authority.HasIssued(certificate) && key != null && !string.IsNullOrEmpty(user) &&
                        key.VerifyData(Encoding.UTF8.GetBytes(login.DeviceId ?? string.Empty), Convert.FromBase64String(login.SignedData.Signature ?? string.Empty),
                            HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1))
                    {
                        return _claimsToken(certificate.SubjectName.Name, user);
                    }
                }
            }
            catch (Exception e) when (e is FormatException || e is CryptographicException)
            {
                // An unreadable certificate or signature is refused like a wrong one.
            }

            return (401, new RestErrorContract { Message = "The certificate or its signature is not accepted." });
        }

        private (int Status, object Body) AuthenticateWithSaml(LoginContract login)
        {
            lock (_samlSignedIn)
            {
                if (login.DeviceId != null && _samlSignedIn.Remove(login.DeviceId))
                {
                    var name = new X500DistinguishedNameBuilder();
                    name.AddCommonName(_username);
                    return _claimsToken(name.Build().Name, _username);
                }
            }

            return (303, new SeeOtherContract { Location = $"https://localhost:{_port()}{SamlPage}{Uri.EscapeDataString(login.DeviceId ?? string.Empty)}" });
        }
    }
}
