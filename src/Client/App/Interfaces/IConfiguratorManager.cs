using System.Security.Cryptography.X509Certificates;
using Shared.Client.Tokens;

namespace Shared.Client.App.Interfaces
{
    /// <summary>
    /// The configuration a headless service signs in with: controller URL, identity provider,
    /// credentials, a trusted CA certificate per controller host and an authentication
    /// certificate. Values are kept as given; nothing here validates them.
    /// </summary>
    public interface IConfiguratorManager
    {
        string ServiceControllerUrl { get; set; }

        string ServiceProvider { get; set; }

        /// <summary>
        /// The name StoreAuthenticationCert returned for the configured certificate.
        /// </summary>
        string ServiceAuthenticationCertificateName { get; set; }

        /// <summary>
        /// Null when no credentials are configured.
        /// </summary>
        Credentials GetCredentials();

        void StoreCredentials(Credentials credentials);

        /// <summary>
        /// The CA certificate for the host as base64 of its DER bytes, or null.
        /// </summary>
        string GetCaCert(string host);

        /// <summary>
        /// Replaces the certificate kept for the host.
        /// </summary>
        void StoreCaCert(string host, string certificate);

        void RemoveCaCert(string host);

        /// <summary>
        /// The stored certificate with its private key, or null when none is stored under the name.
        /// </summary>
        X509Certificate2 GetAuthenticationCert(string name);

        /// <summary>
        /// Stores the PKCS#12 file at the path and returns the name it is stored under; throws
        /// CryptographicException when the file or password is not accepted.
        /// </summary>
        string StoreAuthenticationCert(string path, string password);

        void RemoveControllerUrl();

        void RemoveProvider();

        void RemoveCredentials();

        void RemoveAuthenticationCertificateName();

        /// <summary>
        /// Reads the stored configuration again and hands it to where the next sign-in looks it up.
        /// </summary>
        void ReloadConfiguration();
    }
}
