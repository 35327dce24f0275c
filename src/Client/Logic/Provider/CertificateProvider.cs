/*
 * Manages the client's CA certificate and its VPN client certificate (a PKCS#12 bundle) for one
 * controller, reusing copies from secure storage when it can and fetching or signing new ones when
 * it can't. Setting either certificate raises an update event, and SiteStatusProvider listens to
 * both. The shared CertificationForceUpdate flag links the steps: a freshly fetched CA
 * certificate, or site errors reported to SiteStatusProvider, set it so that the next
 * RetrieveVpnCertificate ignores the stored certificate and has a new one signed. Storing and
 * removing the client certificate rely on the current claims token's distinguished name.
 */
namespace Shared.Client.Logic.Provider
{
    using Components.Controller;
    using Components.Controller.Types;
    using Debug;
    using App.Interfaces;
    using Http.Exceptions;
    using Interfaces;
    using Openssl;
    using Spa;
    using Tokens;
    using Types.RsaKey;

    public class CertificateProvider : ICertificateProvider
    {
        private string _caCertificate;
        private string _vpnCertificate;

        public event VpnCertificateInfoUpdated OnVpnCertificateUpdated;
        public event CaCertificateInfoUpdated OnCaCertificateUpdated;

        private readonly ISecureStorage _secureStorage;
        private readonly ITokenProvider _tokenProvider;
        private readonly ISslProvider _sslProvider;

        /// <summary>
        /// Uses the OpenSSL-backed provider by default; the three-argument overload lets a
        /// different key and certificate builder be passed in.
        /// </summary>
        public CertificateProvider(
            ISecureStorage secureStorage,
            ITokenProvider tokenProvider)
        : this(secureStorage, tokenProvider, new OpenSslProvider())
        {
        }

        public CertificateProvider(
            ISecureStorage secureStorage,
            ITokenProvider tokenProvider,
            ISslProvider sslProvider)
        {
            _secureStorage = secureStorage;
            _tokenProvider = tokenProvider;
            _sslProvider = sslProvider;
        }

        /// <summary>
        /// Every assignment raises OnCaCertificateUpdated, including null and the same value again;
        /// this sets HasChangesToDeploy in SiteStatusProvider.
        /// </summary>
        public string CaCertificate
        {
            get => _caCertificate;
            set
            {
                _caCertificate = value;
                OnCaCertificateUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Read by RetrieveVpnCertificate. It is written here and also by SiteStatusProvider when
        /// sites report certificate errors.
        /// </summary>
        public CertificationForceUpdate CertificationForceUpdate { get; set; }

        /// <summary>
        /// Only this class can assign the VPN certificate. Each assignment raises
        /// OnVpnCertificateUpdated, which makes SiteStatusProvider rebuild its site config.
        /// </summary>
        public string VpnCertificate
        {
            get => _vpnCertificate;
            private set
            {
                _vpnCertificate = value;
                OnVpnCertificateUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Checks the store first, using the controller host as the key. Returns null when the
        /// stored copy is used, and the fetched certificate otherwise. When the certificate is
        /// fetched, it also forces a new VPN certificate, which only takes effect if this runs
        /// before RetrieveVpnCertificate.
        /// </summary>
        public string RetrieveCaCertificate(ControllerUrl controllerUrl, ICaCertificateFetcher fetcher, ISecureStorage storage)
        {
            var certificate = storage.FetchCaCertificate(controllerUrl.Url.Host);
            if (!string.IsNullOrEmpty(certificate))
            {
                Log.Info($"CA certificate found in the storage for '{controllerUrl.Url.Host}'.");
                CaCertificate = certificate;
                return null;
            }

            Log.Info("No CA certificate found in storage. Retrieving from controller.");
            CaCertificate = fetcher.GetCaCertificate(controllerUrl);
            CertificationForceUpdate = CertificationForceUpdate.VpnCert;
            return CaCertificate;
        }

        /// <summary>
        /// Fetches a pending next CA certificate and stores it under the controller host without
        /// changing CaCertificate. A not-found response means none is pending; any other exception
        /// reaches the caller.
        /// </summary>
        public void RetrieveNextCaCertificate(ControllerUrl controllerUrl, ICaCertificateFetcher fetcher, ClaimsToken token)
        {
            try
            {
                Log.Info("Checking next CA certificate.");
                var certificate = fetcher.GetNextCaCertificate(token);

                // Store it.
                Log.Info("Received a next CA certificate. Storing it.");
                _secureStorage.StoreNextCaCertificate(controllerUrl.Url.Host, certificate);
            }
            catch (HttpNotFoundException)
            {
                Log.Info("No next CA certificate in the system.");
            }
        }

        /// <summary>
        /// Clears only the VPN certificate and keeps the CA certificate; the setter still raises
        /// its update event.
        /// </summary>
        public void CleanLoginTokens() { VpnCertificate = null; }

        /// <summary>
        /// Raises two events, the CA update first and then the VPN update.
        /// </summary>
        public void CleanUp()
        {
            CaCertificate = null;
            VpnCertificate = null;
        }

        /// <summary>
        /// Returns an empty SpaConfig when the site has no SPA key, so callers always get an object
        /// back.
        /// </summary>
        public SpaConfig GetSpa(EntitlementToken entitlementToken)
        {
            var spa = new SpaConfig();

            if (entitlementToken.SiteInfo.SpaKey != null)
            {
                spa.Name = entitlementToken.SiteInfo.Id;
                spa.Key = entitlementToken.SiteInfo.SpaKey;
            }

            return spa;
        }

        public bool RetrieveVpnCertificate(
            IVpnCertificateFetcher fetcher,
            ClaimsToken token,
            ISecureStorage storage,
            string storageName)
        {
            var distinguishedName = token.Info.DistinguishedName;
            // This assignment raises the update event even when the store has nothing and returns
            // null.
            VpnCertificate = storage.FetchClientCertificate(storageName);
            // A stored certificate is reused unless a forced VPN renewal is pending; a pending
            // NextCaCert request does not block reuse.
            if (VpnCertificate != null && CertificationForceUpdate != CertificationForceUpdate.VpnCert)
            {
                Log.Info($"VPN certificate found in secure storage for '{distinguishedName}'.");
                return true;
            }

            Log.Info($"No VPN certificate found in secure storage for '{distinguishedName}'. Generating a key-pair for a new one.");
            var keyPair = _sslProvider.GenerateKeyPair();
            Log.Info("A new key-pair for VPN certificate is generated. Requesting for controller to create a certificate out of it.");
            // On failure the method returns without resetting the flag, and VpnCertificate keeps
            // whatever the store returned.
            if (!SignVpnCertificate(keyPair.PublicKey, out var signedClientCertificate, fetcher, token))
            {
                Log.Error($"VPN certificate signing for '{distinguishedName}' has failed.");
                return false;
            }

            Log.Info($"New VPN certificate for '{distinguishedName}' is retrieved from controller.");
            Log.Debug(signedClientCertificate);
            // The flag is reset before VpnCertificate is assigned, so handlers triggered by that
            // assignment already see NoUpdate.
            CertificationForceUpdate = CertificationForceUpdate.NoUpdate;

            Log.Info($"VPN certificate retrieved for {distinguishedName}.");
            // Combines the new private key with the certificate the controller signed to produce
            // the PKCS#12 bundle that goes into site configs.
            VpnCertificate = _sslProvider.CreateCertificate(keyPair, signedClientCertificate);

            return true;
        }

        /// <summary>
        /// A null reply from the fetcher counts as a signing failure.
        /// </summary>
        private static bool SignVpnCertificate(
            string rsaPublicKey,
            out string vpnCertificate,
            IVpnCertificateFetcher fetcher,
            ClaimsToken token)
        {
            vpnCertificate = fetcher.SignVpnCertificate(token, rsaPublicKey);
            return vpnCertificate != null;
        }

        /// <summary>
        /// Does nothing when there is no distinguished name, or when a certificate already exists
        /// for this controller and name, so an existing entry is never overwritten.
        /// </summary>
        public void StoreClientCertificate(ControllerUrl controllerUrl)
        {
            var distinguishedName = _tokenProvider.ClaimsToken?.Info.DistinguishedName;
            if (string.IsNullOrEmpty(distinguishedName) ||
                ControllerCertificate.ClientCertificateExists(controllerUrl, _secureStorage, distinguishedName))
            {
                return;
            }

            var storageName = ControllerCertificate.CreateCertificateStorageName(controllerUrl, distinguishedName);
            _secureStorage.StoreClientCertificate(storageName, VpnCertificate);
        }

        /// <summary>
        /// Without a claims token the storage name can't be built, so the call does nothing.
        /// </summary>
        public void RemoveClientCertificate(ControllerUrl controllerUrl)
        {
            if (_tokenProvider.ClaimsToken == null)
            {
                return;
            }
            var storageName = ControllerCertificate.CreateCertificateStorageName(controllerUrl,
                _tokenProvider.ClaimsToken.Info.DistinguishedName);
            _secureStorage.RemoveClientCertificate(storageName);
        }
    }
}
