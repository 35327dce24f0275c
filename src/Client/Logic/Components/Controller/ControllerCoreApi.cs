/*
 * Wraps one long-lived controller fetcher and forwards authentication, certificate, provider and
 * script operations to it. Initialize or ReinitializeFetcher must run before any forwarding call,
 * and each forwarding call throws if no fetcher exists. CleanUp disposes the fetcher and returns
 * the API to the uninitialized state. Fetchers come from ControllerFetcherFactory using the
 * timeout fixed at construction. Two operations recover from a controller API version mismatch by
 * retrying once at the version the exception reports: CA certificate retrieval on a throwaway
 * fetcher, and provider-name retrieval by rebuilding the shared fetcher.
 */
using System;
using System.Collections.Generic;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.Components.Controller.Exceptions;
using Shared.Client.Logic.Components.Controller.Factory;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Tokens;
using Shared.Debug;

namespace Shared.Client.Logic.Components.Controller
{
    /// <summary>
    /// Holds at most one shared fetcher at a time. The public GetCaCertificate is the only
    /// operation here that works without it, because it builds its own fetcher.
    /// </summary>
    public class ControllerCoreApi : IVpnCertificateFetcher, ICaCertificateFetcher
    {
        private readonly ControllerFetcherFactory _factory;
        private IControllerFetcher _implementation;
        /// <summary>
        /// Fixed for the object's lifetime and handed to the factory for every fetcher it builds,
        /// including the temporary ones used for CA certificates.
        /// </summary>
        private readonly int _connectionTimeout;

        /// <summary>
        /// Always the factory's supported version. Other versions are used only by the retries that
        /// take MaxVersion from a version-incompatible exception.
        /// </summary>
        private int ApiVersionInUse => ControllerFetcherFactory.SupportedApi;

        /// <summary>
        /// False before Initialize, after CleanUp, and after a ReinitializeFetcher whose factory
        /// call threw.
        /// </summary>
        public bool IsInitialized => _implementation != null;

        public ControllerCoreApi(int connectionTimeout)
        {
            _connectionTimeout = connectionTimeout;
            _factory = new ControllerFetcherFactory();
        }

        public void Initialize(ControllerUrl controllerUrl, string caCertificate)
        {
            ReinitializeFetcher(controllerUrl, ApiVersionInUse, caCertificate);
        }

        /// <summary>
        /// Disposes the current fetcher before replacing it, so repeated reinitialization never
        /// leaks the old connection. Safe to call when nothing is initialized yet. When the new
        /// fetcher cannot be built, the API is left uninitialized.
        /// </summary>
        public void ReinitializeFetcher(ControllerUrl controllerUrl, int apiVersion, string caCert)
        {
            _implementation?.Dispose();
            _implementation = null;
            _implementation = CreateFetcherImpl(controllerUrl, apiVersion, caCert);
        }

        /// <summary>
        /// Unlike ReinitializeFetcher, this builds nothing afterwards. A second call does nothing
        /// because it sees null, and forwarding calls throw until Initialize runs again.
        /// </summary>
        public void CleanUp()
        {
            if (_implementation != null)
            {
                _implementation.Dispose();
                _implementation = null;
            }
        }

        /// <summary>
        /// Called at the start of every forwarding method, so a missing fetcher shows up as
        /// InvalidOperationException rather than a NullReferenceException.
        /// </summary>
        private void CheckInitialized()
        {
            if (_implementation == null)
            {
                throw new InvalidOperationException("Controller API is not initialized");
            }
        }

        private IControllerFetcher CreateFetcherImpl(ControllerUrl controllerUrl, int apiVersion, string caCert)
        {
            return _factory.CreateControllerFetcher(apiVersion, controllerUrl, caCert, _connectionTimeout);
        }

        public string GetNextCaCertificate(ClaimsToken claimsToken)
        {
            CheckInitialized();
            return _implementation.GetNextCaCertificate(claimsToken);
        }

        /// <summary>
        /// Needs no prior Initialize. The first attempt uses the supported version; if the
        /// controller rejects it as incompatible, one retry uses the exception's MaxVersion, and a
        /// second incompatibility propagates. For example, if the controller reports MaxVersion 2,
        /// the request is made at SupportedApi and then at 2.
        /// </summary>
        public string GetCaCertificate(ControllerUrl controllerUrl)
        {
            try
            {
                return GetCaCertificate(controllerUrl, ApiVersionInUse);
            }
            catch (ControllerApiVersionIncompatibleException e)
            {
                return GetCaCertificate(controllerUrl, e.MaxVersion);
            }
        }

        /// <summary>
        /// Passes a null CA certificate because the CA is what is being fetched. The using block
        /// disposes the temporary fetcher even when the request throws, and the shared fetcher is
        /// not touched.
        /// </summary>
        private string GetCaCertificate(ControllerUrl controllerUrl, int apiVersion)
        {
            using (var fetcher = CreateFetcherImpl(controllerUrl, apiVersion, null))
            {
                return fetcher.GetCaCertificate();
            }
        }

        /// <summary>
        /// On a version mismatch the shared fetcher is rebuilt at the reported version and the call
        /// repeats once, as in GetCaCertificate. A second incompatibility exception reaches the
        /// caller.
        /// </summary>
        public List<IdentityProvider> RetrieveProviderNames(ControllerUrl controllerUrl, string caCert)
        {
            Log.Info("Retrieving provider names from controller.");
            try
            {
                return GetProviderNames();
            }
            catch (ControllerApiVersionIncompatibleException e)
            {
                // ControllerFetcher raises this exception when the controller answers
                // not-acceptable. Rebuilding here also replaces the fetcher that every other
                // method uses, at the reported version.
                ReinitializeFetcher(controllerUrl, e.MaxVersion, caCert);
                return GetProviderNames();
            }
        }

        private List<IdentityProvider> GetProviderNames()
        {
            CheckInitialized();
            return _implementation.GetProviderNames();
        }

        public IdentityProvider GetIdentityProviderByName(string name)
        {
            CheckInitialized();
            return _implementation.GetProviderByName(name);
        }

        public IdentityProvider GetIdentityProviderById(Guid id)
        {
            CheckInitialized();
            return _implementation.GetProviderById(id);
        }

        /// <summary>
        /// This method and the ones after it forward unchanged after the guard and do not retry on
        /// a version mismatch, so ControllerApiVersionIncompatibleException reaches their callers.
        /// </summary>
        public string SignVpnCertificate(ClaimsToken token, string rsaPublicKey)
        {
            CheckInitialized();
            return _implementation.SignVpnCertificate(token, rsaPublicKey);
        }

        public List<Contracts.DeviceScriptFileContract> DownloadScripts(ClaimsToken claimsToken, IEnumerable<string> scriptsToDownload)
        {
            CheckInitialized();
            return _implementation.DownloadScripts(claimsToken, scriptsToDownload);
        }

        public AuthenticationResponse GetClaimsToken(IdentityProvider provider, DeviceInfo deviceInfo, ClaimsToken claimsToken, string onBoardingCookie)
        {
            CheckInitialized();
            return _implementation.GetClaimsToken(provider, deviceInfo, claimsToken, onBoardingCookie);
        }

        public ClaimsToken RefreshClaimsToken(ClaimsToken claimsToken)
        {
            CheckInitialized();
            return _implementation.RefreshClaimsToken(claimsToken);
        }

        public ClaimsToken GetEnterPasswordClaimsToken(ClaimsToken claimsToken, EnterPasswordInfo info)
        {
            CheckInitialized();
            return _implementation.GetEnterPasswordClaimsToken(claimsToken, info);
        }

        public ClaimsToken GetOtpAuthenticationClaimsToken(ClaimsToken claimsToken, OtpRequestInformation info)
        {
            CheckInitialized();
            return _implementation.GetOtpAuthenticationClaimsToken(claimsToken, info);
        }

        public AuthenticationResponse OnBoardWithOtp(IdentityProvider provider, DeviceInfo deviceInfo, string otp, string radiusState, int timeout)
        {
            CheckInitialized();
            return _implementation.OnBoardWithOtp(provider, deviceInfo, otp, radiusState, timeout);
        }

        public IOtpSeed InitializeOtpSeed(ClaimsToken claimsToken, Guid providerId, string password)
        {
            CheckInitialized();
            return _implementation.InitializeOtpSeed(claimsToken, providerId, password);
        }

        public IOtpSeed InitializeOnBoardingOtpSeed(IdentityProvider provider, DeviceInfo deviceInfo)
        {
            CheckInitialized();
            return _implementation.InitializeOnBoardingOtpSeed(provider, deviceInfo);
        }

        public AuthorizationData Authorize(ClaimsToken claimsToken, UntrustedClaimsToken untrustedClaimsToken)
        {
            CheckInitialized();
            return _implementation.Authorize(claimsToken, untrustedClaimsToken);
        }
    }
}
