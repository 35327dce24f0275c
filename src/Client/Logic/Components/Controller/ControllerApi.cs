/*
 * Couples ControllerCoreApi with secure storage, the certificate provider, the token provider and
 * the untrusted claims handler, so that each controller exchange also updates local client state.
 * Authentication results pass through HandlePostAuthentication, which stores the on-boarding
 * cookie, replaces the claims token, refreshes DNS, FIPS and inactivity settings, and starts the
 * device claims update. Later calls such as UpdateEntitlementTokens, UpdateVpnCertificate,
 * ValidateOtp and ValidateEnterPassword read that claims token back from the token provider, and
 * the OTP and password calls replace it on success. CA certificate migration switches CoreApi, the
 * on-boarding cookie prefix and the provider's CA certificate together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Exceptions;
using Shared.Client.Logic.Components.Controller.Interfaces;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Resources;
using Shared.Client.Tokens;
using Shared.Debug;
using Shared.Extensions;
using Shared.Http;
using Shared.Http.Exceptions;
using Shared.Utility.Json;

namespace Shared.Client.Logic.Components.Controller
{
    public class ControllerApi : IControllerApi,
        IRemedyActionHandler
    {
        /// <summary>
        /// Raised only from UpdateFipsSettings, and only when the flag actually changes.
        /// </summary>
        public event FipsEnabledConfigUpdated OnFipsEnabledChanged;
        /// <summary>
        /// Raised only from UpdateDnsSettings, and only when the new settings differ from the
        /// current ones.
        /// </summary>
        public event DnsSettingsChanged OnDnsSettingsChanged;

        public ControllerCoreApi CoreApi { get; }
        public bool IsInitialized => CoreApi.IsInitialized;
        public bool FipsEnabled { get; private set; }
        public DnsSettings DnsSettings { get; private set; }
        /// <summary>
        /// Copied from every authentication response; ClientIdleLogic treats zero or less as idle
        /// detection switched off.
        /// </summary>
        public int InactivityTimeoutMinutes { get; private set; }

        private readonly ISecureStorage _secureStorage;
        private readonly ICertificateProvider _certificateProvider;
        private readonly ITokenProvider _tokenProvider;
        private readonly IUntrustedClaimsHandler _untrustedClaimsHandler;

        public ControllerApi(ISecureStorage secureStorage, ICertificateProvider certificateProvider, ITokenProvider tokenProvider, IUntrustedClaimsHandler untrustedClaimsHandler, int connectionTimeout)
        {
            CoreApi = new ControllerCoreApi(connectionTimeout);
            _secureStorage = secureStorage;
            _certificateProvider = certificateProvider;
            _tokenProvider = tokenProvider;
            _untrustedClaimsHandler = untrustedClaimsHandler;
        }

        /// <summary>
        /// Clears DnsSettings and FipsEnabled directly instead of going through the update helpers,
        /// so neither OnDnsSettingsChanged nor OnFipsEnabledChanged fires for this reset.
        /// </summary>
        public void CleanUp()
        {
            CoreApi.CleanUp();
            _untrustedClaimsHandler.CleanUp();
            DnsSettings = default;
            FipsEnabled = false;
        }

        /// <summary>
        /// The CA certificate is read at call time, so after MigrateNextCaCertificate the fetcher
        /// is rebuilt with the migrated certificate.
        /// </summary>
        public void ReinitializeFetcher(ControllerUrl controllerUrl, int apiVersion)
        {
            CoreApi.ReinitializeFetcher(controllerUrl, apiVersion, _certificateProvider.CaCertificate);
        }

        public List<IdentityProvider> RetrieveProviderNames(ControllerUrl controllerUrl)
        {
            return CoreApi.RetrieveProviderNames(controllerUrl, _certificateProvider.CaCertificate);
        }

        public IdentityProvider FetchIdentityProviderByName(string name)
        {
            return CoreApi.GetIdentityProviderByName(name);
        }

        public IdentityProvider FetchIdentityProviderById(Guid id)
        {
            return CoreApi.GetIdentityProviderById(id);
        }

        /// <summary>
        /// Looks up the stored on-boarding cookie, requests a claims token from the controller with
        /// that cookie and the current claims token, then passes the response to
        /// HandlePostAuthentication with the same cookie key so that any fresh cookie replaces the
        /// old one. The provider's token is discarded only after that handling has returned.
        /// </summary>
        public PostAuthenticationResponse UpdateClaimsToken(DeviceInfo deviceInfo, IdentityProvider provider)
        {
            Log.Info("Retrieving claims token.");

            var caCertificate = _certificateProvider.CaCertificate;

            // Retrieve on-boarding cookie from secure storage
            var onBoardingCookieKey = ControllerOnBoarding.DistinguishedOnBoardingCookieKey(
                caCertificate,
                provider,
                deviceInfo);
            string onBoardingCookieValue = null;
            // A null key skips storage entirely: the request goes out without a cookie, and
            // HandlePostAuthentication will not store one either.
            if (onBoardingCookieKey != null)
            {
                Log.Info($"Fetching on-boarding cookie for '{onBoardingCookieKey}' from secure storage.");
                onBoardingCookieValue = _secureStorage.FetchOnBoardingCookie(onBoardingCookieKey);

                if (string.IsNullOrEmpty(onBoardingCookieValue))
                {
                    // Fallback to legacy format that didn't include deviceInfo.Id
                    var legacyOnBoardingCookieKey = ControllerOnBoarding.DistinguishedOnBoardingCookieKey(caCertificate, provider, deviceInfo, false);
                    // The legacy key is built with the extra false argument. A cookie found under
                    // it is copied to the new key so the next lookup succeeds directly, but the
                    // legacy entry is not removed here.
                    onBoardingCookieValue = _secureStorage.FetchOnBoardingCookie(legacyOnBoardingCookieKey);
                    if (!string.IsNullOrEmpty(onBoardingCookieValue))
                    {
                        Log.Info("Found on-boarding cookie with old format. Migrate to new format.");
                        _secureStorage.StoreOnBoardingCookie(onBoardingCookieKey, onBoardingCookieValue);
                    }
                    else
                    {
                        Log.Info("No on-boarding cookie found.");
                        // Turns an empty string from storage into null, so the controller call
                        // never receives "" as a cookie.
                        onBoardingCookieValue = null;
                    }
                }
                else
                {
                    Log.Info($"On-boarding cookie available for '{onBoardingCookieKey}'.");
                }
            }

            var authenticationResponse = CoreApi.GetClaimsToken(
                    provider,
                    deviceInfo,
                    _tokenProvider.ClaimsToken,
                    onBoardingCookieValue);

            var result = HandlePostAuthentication(authenticationResponse, onBoardingCookieKey);

            provider.DiscardToken();

            return result;
        }

        /// <summary>
        /// Sends both the claims token and the untrusted claims token. The token provider's
        /// authorization data is replaced only when at least one token comes back, so an empty
        /// answer keeps the previous entitlements while the caller still receives the empty result.
        /// </summary>
        public AuthorizationData UpdateEntitlementTokens()
        {
            Log.Info("Retrieving entitlement tokens.");

            var authorizationData = CoreApi.Authorize(
                _tokenProvider.ClaimsToken,
                _untrustedClaimsHandler.UntrustedClaimsToken);

            if (authorizationData.Tokens.Count > 0)
            {
                Log.Info($"{authorizationData.Tokens.Count} new entitlement token(s) retrieved.");

                foreach (var info in authorizationData.UiInfos)
                {
                    Log.Info($"Entitlements for '{info.SiteName}': {string.Join(", ", info.Entitlements.Select(e => e.DisplayName))}");
                }

                _tokenProvider.AuthorizationData = authorizationData;
            }

            return authorizationData;
        }

        public bool UpdateVpnCertificate(ControllerUrl controllerUrl)
        {
            Log.Info("Retrieving VPN certificate.");

            // The null-conditional covers a missing claims token. RetrieveVpnCertificate
            // dereferences ClaimsToken without a guard and relies on this check having passed
            // first.
            var distinguishedName = _tokenProvider.ClaimsToken?.Info.DistinguishedName;
            if (string.IsNullOrEmpty(distinguishedName))
            {
                // With no claims token or no distinguished name, the claims token is marked
                // expired and the method reports failure without contacting the controller.
                _tokenProvider.ClaimsTokenValidity = TokenValidity.Expired; //Claims token invalid
                return false;
            }

            if (!RetrieveVpnCertificate(controllerUrl))
            {
                Log.Warn("[InternalProcess: RetrieveVpnCertificate failed]");
                return false;
            }

            return true;
        }

        private bool RetrieveVpnCertificate(ControllerUrl controllerUrl)
        {
            var distinguishedName = _tokenProvider.ClaimsToken.Info.DistinguishedName;
            // The storage name joins the distinguished name and the controller host, matching the
            // name ControllerCertificate.ClientCertificateExists looks up.
            var certificateStorageName = ControllerCertificate.CreateCertificateStorageName(
                controllerUrl,
                distinguishedName);

            return _certificateProvider.RetrieveVpnCertificate(
                CoreApi,
                _tokenProvider.ClaimsToken,
                _secureStorage,
                certificateStorageName);
        }

        /// <summary>
        /// Runs in a fixed order. The cookie is stored first, then the claims token is replaced
        /// before the DNS and FIPS change events fire, so handlers already see the new token. The
        /// device claims update runs last. The returned object carries only the password warning,
        /// if one was sent.
        /// </summary>
        public PostAuthenticationResponse HandlePostAuthentication(AuthenticationResponse authenticationResponse, string onBoardingKey)
        {
            var result = new PostAuthenticationResponse();

            // Store on-boarding cookie only if AuthenticationResponse wants us to
            if (authenticationResponse.OnBoardingCookie != null && onBoardingKey != null)
            {
                Log.Info("A new on-boarding cookie received, storing");
                _secureStorage.StoreOnBoardingCookie(onBoardingKey, authenticationResponse.OnBoardingCookie);
            }

            if (authenticationResponse.PasswordWarning != null)
            {
                Log.Info("Password expiration warning received.");
                result.PasswordWarning = authenticationResponse.PasswordWarning;
            }

            // A null ClaimsToken throws here, after the cookie has been stored but before the
            // token and any settings are updated.
            Log.Info($"Authentication succeeded. Claims Token: [{authenticationResponse.ClaimsToken.Info}], " +
                     $"On-demand Claims: [{authenticationResponse.OnDemandClaims.ToArrayString()}], " +
                     $"Device Scripts: [{authenticationResponse.DeviceScriptChecksums.ToArrayString()}]");
            _tokenProvider.ClaimsToken = authenticationResponse.ClaimsToken;
            UpdateDnsSettings(authenticationResponse);
            UpdateFipsSettings(authenticationResponse.FipsEnabled);
            InactivityTimeoutMinutes = authenticationResponse.InactivityTimeoutMinutes;

            // The download callback captures this response's claims token rather than reading the
            // token provider, so script downloads use exactly the token that listed them.
            _untrustedClaimsHandler.RunDeviceClaimsUpdate(
                authenticationResponse.OnDemandClaims,
                authenticationResponse.DeviceScriptChecksums,
                scriptsToDownload => CoreApi.DownloadScripts(
                    authenticationResponse.ClaimsToken,
                    scriptsToDownload));

            return result;
        }

        /// <summary>
        /// Returns false and sets NoUpdate when storage has no further CA certificate for the host,
        /// which ends the retry cycle. Otherwise it reinitializes CoreApi, migrates storage, adopts
        /// the new certificate and forces a VPN certificate update.
        /// </summary>
        public bool MigrateNextCaCertificate(ControllerUrl controllerUrl)
        {
            Log.Info(
                $"SSL certificate of controller '{controllerUrl.Url.Host}' was not accepted. " +
                "Trying the next CA certificate stored in the system.");

            var newCaCertificate = _secureStorage.FetchNextCaCertificate(controllerUrl.Url.Host);
            if (newCaCertificate == null)
            {
                _certificateProvider.CertificationForceUpdate =
                    CertificationForceUpdate.NoUpdate; //No next certificate found, set to NoUpdate to avoid endless loop.
                Log.Info("No next CA certificate found.");
                return false;
            }

            CoreApi.Initialize(controllerUrl, newCaCertificate);
            Log.Info("Next CA certificate is in use. Migrating storage.");

            // Migrate the on-boarding cookie storage from the old CA certificate prefix to the new one.
            var oldOnBoardingPrefix = ControllerOnBoarding.GetOnBoardingPrefix(_certificateProvider.CaCertificate);
            var onBoardingPrefix = ControllerOnBoarding.GetOnBoardingPrefix(newCaCertificate);
            _secureStorage.MigrateNextCaCertificate(controllerUrl.Url.Host, oldOnBoardingPrefix, onBoardingPrefix);

            _certificateProvider.CaCertificate = newCaCertificate;
            _certificateProvider.CertificationForceUpdate = CertificationForceUpdate.VpnCert; //Certificate used, VPN certificate needs to be updated

            return true;
        }

        /// <summary>
        /// The password is sent only when the provider is a CredentialProvider, otherwise null. It
        /// returns false, with otpSeed null, when the controller returns no seed or an IO or HTTP
        /// error occurs; those errors are logged, and any other exception propagates.
        /// </summary>
        public bool InitializeOtpSeed(IdentityProvider identityProvider, Guid providerId, out IOtpSeed otpSeed)
        {
            Log.Info($"Initializing OTP seed for {providerId}");
            otpSeed = null;
            try
            {
                otpSeed = CoreApi.InitializeOtpSeed(_tokenProvider.ClaimsToken, providerId, (identityProvider as CredentialProvider)?.Credentials.Password);

                if (otpSeed != null)
                {
                    return true;
                }
            }
            catch (IOException ioEx)
            {
                Log.Error($"Connection to controller during OTP seed initialization has failed. Reason: {ioEx.Message}");
            }
            catch (HttpException httpEx)
            {
                Log.Error($"Request to controller during OTP initialization has been rejected. Reason: (HTTP {httpEx.StatusCode}) {httpEx.Message}");
            }

            return false;
        }

        /// <summary>
        /// Turns failures into ErrorMessageException. An IO failure keeps the exception's own
        /// message, while an HTTP rejection shows the generic internal error text. The URL is used
        /// only for logging.
        /// </summary>
        public IOtpSeed InitializeOnBoardingOtpSeed(ControllerUrl controllerUrl, DeviceInfo deviceInfo, IdentityProvider provider)
        {
            Log.Info("Initializing on-boarding OTP seed.");

            try
            {
                return CoreApi.InitializeOnBoardingOtpSeed(provider, deviceInfo);
            }
            catch (IOException ioEx)
            {
                Log.Error($"Connection to controller '{controllerUrl}' during on-boarding OTP seed initialization has failed. Reason: {ioEx.Message}");
                throw new ErrorMessageException(ioEx.Message);
            }
            catch (HttpException httpEx)
            {
                Log.Error($"Request to controller '{controllerUrl}' during on-boarding OTP initialization has been rejected. Reason: (HTTP {httpEx.StatusCode}) {httpEx.Message}");
                throw new ErrorMessageException(DisplayMessages.InternalError);
            }
        }

        /// <summary>
        /// Reports failure by throwing ErrorMessageException or RadiusReinitializeException rather
        /// than returning a status. The canceled flag is read only after the controller call
        /// completes: a token obtained after cancellation is discarded silently, and the current
        /// claims token stays in place.
        /// </summary>
        public void ValidateOtp(
            IdentityProvider identityProvider,
            OtpRequestInformation info,
            ref bool canceled)
        {
            Log.Info($"Sending OTP pin to controller. {info}");

            if (!CoreApi.IsInitialized)
            {
                throw new ErrorMessageException(DisplayMessages.ControllerConnectionError);
            }

            if (info.SendPassword)
            {
                // "SendPassword" means that the password is used to authenticate
                info.Otp = (identityProvider as CredentialProvider)?.Credentials.Password;
            }

            try
            {
                var claimsToken = CoreApi.GetOtpAuthenticationClaimsToken(
                    _tokenProvider.ClaimsToken,
                    info);

                if (canceled)
                {
                    Log.Info($"Successfully got a new claims token with OTP for {info.RemedyProperties.ClaimSuffix} but the OTP was canceled by user, so discarding it.");
                    return;
                }

                if (claimsToken != null)
                {
                    Log.Info($"Successfully got a new claims token with OTP for {info.RemedyProperties.ClaimSuffix}.");
                    _tokenProvider.ClaimsToken = claimsToken;
                }
                else
                {
                    // This exception is thrown inside the try block but is caught by neither
                    // handler below, so it reaches the caller unchanged.
                    throw new ErrorMessageException(DisplayMessages.InternalError);
                }
            }
            catch (IOException ioEx)
            {
                Log.Error($"Connection to controller during OTP authentication has failed. Reason: {ioEx.Message}");
                throw new ErrorMessageException(ioEx.Message);
            }
            catch (HttpException httpEx)
            {
                string controllerMessage = null;
                // Only a 401 body is parsed as a controller error contract to extract the
                // controller's message; every other status passes null onward.
                if (httpEx.StatusCode == (int)HttpStatusCode.Unauthorized)
                {
                    controllerMessage = Serializer.ToObject<Contracts.Error.ControllerErrorContract>(httpEx.Body).Message;
                }

                if (info.State != null)
                {
                    // RADIUS request, throw specific exception that will tear-down the current RADIUS handshake and start a new one.
                    if (httpEx.StatusCode == (int)HttpStatusCode.Unauthorized ||
                        httpEx.StatusCode == (int)HttpStatusCode.InternalServerError)
                    {
                        throw new RadiusReinitializeException(httpEx, controllerMessage);
                    }
                }

                Log.Error($"Request to controller during OTP authentication has been rejected. Reason: (HTTP {httpEx.StatusCode}) {httpEx.Message}");
                // The displayed text is picked from the push and FIDO2 flags and from whether the
                // status counts as invalid input; the same flag is passed on to the exception.
                var isInputOrConnectionError = HttpResponseCode.IsHttpErrorInvalidInput(httpEx.StatusCode);
                throw new ErrorMessageException(
                    ControllerOtp.GetOtpErrorMessage(info.Push, info.FIDO2, isInputOrConnectionError),
                    controllerMessage,
                    isInputOrConnectionError);
            }
        }

        /// <summary>
        /// Unlike ValidateOtp, this method reports failure through errorMessage and a false return
        /// instead of throwing. It returns true only after a new claims token has been stored, and
        /// errorMessage stays null in that case.
        /// </summary>
        public bool ValidateEnterPassword(
            EnterPasswordInfo info,
            out ErrorMessage errorMessage)
        {
            Log.Info($"Sending Password to controller. {info}]");

            errorMessage = null;

            if (!CoreApi.IsInitialized)
            {
                errorMessage = new ErrorMessage(DisplayMessages.ControllerConnectionError);
                return false;
            }

            try
            {
                var claimsToken = CoreApi.GetEnterPasswordClaimsToken(
                    _tokenProvider.ClaimsToken,
                    info);

                if (claimsToken != null)
                {
                    Log.Info($"Successfully got a new claims token with Password for {info.RemedyProperties.ClaimSuffix}.");
                    _tokenProvider.ClaimsToken = claimsToken;
                    return true;
                }

                errorMessage = new ErrorMessage(DisplayMessages.InternalError);
                return false;
            }
            catch (HttpException httpEx)
            {
                Log.Error($"Request to controller during Password authentication has been rejected. Reason: (HTTP {httpEx.StatusCode}) {httpEx.Message}");

                var message = DisplayMessages.InternalError;

                // For invalid-input statuses the message depends on what the request carried,
                // checked in order: a SAML token, then signed data, then the password. For
                // example, a request with both a SAML token and signed data reports SamlFailed.
                // Any other status keeps the internal error text.
                if (HttpResponseCode.IsHttpErrorInvalidInput(httpEx.StatusCode))
                {
                    if (!string.IsNullOrEmpty(info.SamlToken))
                    {
                        message = DisplayMessages.SamlFailed;
                    }
                    else if (info.SignedData != null)
                    {
                        message = DisplayMessages.CertificateFailed;
                    }
                    else
                    {
                        message = DisplayMessages.InvalidPassword;
                    }
                }

                errorMessage = new ErrorMessage(message);
            }
            catch (IOException ioEx)
            {
                Log.Error($"Connection to controller during Password authentication has failed. Reason: {ioEx.Message}");
                errorMessage = new ErrorMessage(ioEx.Message);
            }

            return false;
        }

        private void UpdateDnsSettings(AuthenticationResponse authenticationResponse)
        {
            // Builds the settings from the response's servers, search domains and block flag, then
            // compares them with the current value to decide whether listeners need notifying.
            var settings = new DnsSettings(
                authenticationResponse.DnsServers,
                authenticationResponse.DnsSearchDomains,
                authenticationResponse.BlockLocalDnsRequests);

            if (!DnsSettings.Equals(settings))
            {
                DnsSettings = settings;
                OnDnsSettingsChanged?.Invoke();
            }
        }

        private void UpdateFipsSettings(bool fipsEnabled)
        {
            // The flag is logged on every authentication, even when it is unchanged.
            Log.Debug(fipsEnabled.ToString());

            if (FipsEnabled != fipsEnabled)
            {
                FipsEnabled = fipsEnabled;
                OnFipsEnabledChanged?.Invoke(fipsEnabled);
            }
        }
    }
}
