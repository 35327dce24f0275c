using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Spa;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Provider.Interfaces
{
    /// <summary>
    /// Holds the controller's CA certificate and the client (VPN) certificate of the session,
    /// fetches and stores them, and gives each site its SPA identity. It cannot check a
    /// certificate against the controller by itself.
    /// </summary>
    public interface ICertificateProvider
    {
        event VpnCertificateInfoUpdated OnVpnCertificateUpdated;

        event CaCertificateInfoUpdated OnCaCertificateUpdated;

        string CaCertificate { get; set; }

        /// <summary>
        /// Base64 PKCS#12 of the client certificate and its key, or null.
        /// </summary>
        string VpnCertificate { get; }

        CertificationForceUpdate CertificationForceUpdate { get; set; }

        SpaConfig GetSpa(EntitlementToken entitlementToken);

        /// <summary>
        /// Takes the CA from storage, or else from the controller; returns the fetched CA, or
        /// null when it came from storage.
        /// </summary>
        string RetrieveCaCertificate(ControllerUrl controllerUrl, ICaCertificateFetcher fetcher, ISecureStorage storage);

        /// <summary>
        /// Stores the controller's next CA, when it has one.
        /// </summary>
        void RetrieveNextCaCertificate(ControllerUrl controllerUrl, ICaCertificateFetcher fetcher, ClaimsToken token);

        /// <summary>
        /// Takes the stored client certificate, or has the controller sign a new one; false when
        /// signing failed.
        /// </summary>
        bool RetrieveVpnCertificate(IVpnCertificateFetcher fetcher, ClaimsToken token, ISecureStorage storage, string storageName);

        void StoreClientCertificate(ControllerUrl controllerUrl);

        void RemoveClientCertificate(ControllerUrl controllerUrl);

        void CleanLoginTokens();
    }
}
