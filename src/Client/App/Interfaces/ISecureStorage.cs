namespace Shared.Client.App.Interfaces
{
    /// <summary>
    /// The secrets of the client: CA certificates per controller host (the current one and the
    /// next one), client certificates, on-boarding cookies, the SPA configuration and remembered
    /// credentials. The store itself decides how well they are protected.
    /// </summary>
    public interface ISecureStorage
    {
        /// <summary>
        /// The trusted CA certificate (PEM) for the host, or null.
        /// </summary>
        string FetchCaCertificate(string host);

        void StoreCaCertificate(string host, string certificate);

        /// <summary>
        /// True when the certificate is one of the stored CA certificates.
        /// </summary>
        bool VerifyCertificate(string certificate);

        /// <summary>
        /// The CA certificate the controller will move to, or null when none is stored.
        /// </summary>
        string FetchNextCaCertificate(string host);

        void StoreNextCaCertificate(string host, string certificate);

        /// <summary>
        /// Makes the next CA certificate of the host the current one and moves every on-boarding
        /// cookie whose key starts with the old prefix to the new prefix.
        /// </summary>
        void MigrateNextCaCertificate(string host, string oldOnBoardingPrefix, string newOnBoardingPrefix);

        /// <summary>
        /// The cookie stored under the key, or null.
        /// </summary>
        string FetchOnBoardingCookie(string key);

        void StoreOnBoardingCookie(string key, string value);

        /// <summary>
        /// The PKCS#12 (base64) stored under the name, or null.
        /// </summary>
        string FetchClientCertificate(string storageName);

        void StoreClientCertificate(string storageName, string certificate);

        void RemoveClientCertificate(string storageName);

        /// <summary>
        /// The stored SPA configuration text, or null.
        /// </summary>
        string GetSpaConfig();

        void StoreSpaConfig(string spaConfig);

        void ClearSpaConfig();

        /// <summary>
        /// Forgets the remembered sign-in credentials.
        /// </summary>
        void RemoveCredentials();

        /// <summary>
        /// Forgets everything stored.
        /// </summary>
        void Wipe();
    }
}
