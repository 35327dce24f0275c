/*
 * Runs the client's login to a controller: SetNewController stores the controller URL and installs
 * its CA certificate, GetProviders lists identity providers, and Login then gets a claims token,
 * entitlement tokens and a VPN certificate, in that order. The three mutable fields are the shared
 * state. SetNewController must run before any method that calls IsOperationValid, and Login must
 * run before the entitlement, VPN and on-boarding OTP steps, because it stores the identity
 * provider and device info they need. Most failures are turned into ErrorMessageException, which
 * carries a display message and a reconnect flag, and a failed Login clears its partial tokens.
 * Static helpers build on-boarding cookie keys and choose OTP error messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts.Error;
using Shared.Client.Logic.Components.Controller.Exceptions;
using Shared.Client.Logic.Components.Controller.Interfaces;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.Login.Handler;
using Shared.Client.Logic.Components.UserAction.Interfaces;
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
using Shared.Openssl.Exceptions;
using Shared.Utility.Json;

namespace Shared.Client.Logic.Components.Controller
{
    /// <summary>
    /// This class handles the controller authentication logic for accessing provider names, login and on-boarding.
    /// </summary>
    /// <remarks>
    /// The token lifetimes for requesting these controller tokens is defined by:
    /// - CACert: Login.
    /// - Claims: Login, On-boarding.
    /// - Entitlements: Login, On-boarding.
    /// - Vpn: see UpdateVpnToken.
    /// </remarks>
    public class ControllerLoginApi : IControllerLoginApi
    {
        /// <summary>
        /// Set by SetNewController and checked by every IsOperationValid call. CleanUp sets it back
        /// to null.
        /// </summary>
        private ControllerUrl _controllerUrl;
        /// <summary>
        /// Set by Login from LoginData and needed by the checkAll validation in the entitlement,
        /// VPN and OTP steps. CleanLoginTokens does not reset it, so an OTP retry after a failed
        /// Login can still use it.
        /// </summary>
        private IdentityProvider _identityProvider;
        private DeviceInfo _deviceInfo;

        private readonly ControllerApi _controllerApi;
        private readonly ICertificateProvider _certificateProvider;
        private readonly ISecureStorage _secureStorage;
        private readonly ITokenProvider _tokenProvider;

        public ControllerLoginApi(ControllerApi controllerApi, ICertificateProvider certificateProvider,
            ISecureStorage secureStorage, ITokenProvider tokenProvider)
        {
            _controllerApi = controllerApi;
            _certificateProvider = certificateProvider;
            _secureStorage = secureStorage;
            _tokenProvider = tokenProvider;
        }

        /// <inheritdoc/>
        public void CleanUp()
        {
            // After this, SetNewController must run again before any validated operation.
            _controllerUrl = null;
            _identityProvider = null;
            _deviceInfo = null;
            _controllerApi.CleanUp();
        }

        /// <summary>
        /// Clears the claims token, the authorization data and the certificate provider's login
        /// tokens. Each catch in Login calls it, so no partial token set remains after a failed
        /// attempt.
        /// </summary>
        private void CleanLoginTokens()
        {
            _tokenProvider.ClaimsToken = null;
            _tokenProvider.AuthorizationData = null;
            _certificateProvider.CleanLoginTokens();
        }

        /// <summary>
        /// Throws InvalidOperationException when required state is missing. With checkAll false,
        /// only the controller URL is required. With checkAll true, the identity provider and
        /// device info that Login stores must also be set.
        /// </summary>
        private void IsOperationValid(bool checkAll = false)
        {
            if (_controllerUrl == null)
            {
                Log.Error("Login called without settings controller Url");
                throw new InvalidOperationException();
            }

            if (!checkAll)
                return;

            if (_identityProvider == null)
            {
                Log.Error("Login called without settings identity provider");
                throw new InvalidOperationException();
            }

            if (_deviceInfo == null)
            {
                Log.Error("Login called without settings device info");
                throw new InvalidOperationException();
            }
        }

        /// <inheritdoc/>
        public void SetNewController(ControllerUrl controllerUrl, out string newCertificate)
        {
            // The URL is stored before the certificate is fetched, so it stays set even when this
            // method throws.
            _controllerUrl = controllerUrl;
            Log.Debug($"[SetControllerUrl: hostInfo '{controllerUrl}']");
            try
            {
                // A null result means no new certificate is installed, and the provider's existing
                // CaCertificate is used to initialize the core API instead.
                newCertificate = _certificateProvider.RetrieveCaCertificate(controllerUrl,
                    _controllerApi.CoreApi, _secureStorage);
                try
                {
                    _controllerApi.CoreApi.Initialize(controllerUrl, newCertificate ?? _certificateProvider.CaCertificate);
                }
                catch (CertificateInvalidException)
                {
                    // The fetched certificate was rejected, so it is dropped and the next CA is
                    // tried. If migration returns false, the user sees InvalidCertificateError
                    // with reconnect allowed. An ErrorMessageException thrown here is not caught
                    // by the outer catch clauses that follow.
                    newCertificate = null;
                    if (!_controllerApi.MigrateNextCaCertificate(controllerUrl))
                        throw new ErrorMessageException(DisplayMessages.InvalidCertificateError, reconnect: true);
                }
            }
            catch (ApiVersionIncompatibleException e)
            {
                // An API version mismatch cannot be fixed by retrying, so reconnect is false.
                newCertificate = null;
                Log.Error($"Incompatible API version with controller '{controllerUrl}'. Details: {e.Message}]");
                throw new ErrorMessageException(DisplayMessages.ApiIncompatibleError, reconnect: false);
            }
            catch (CertificateInvalidException e)
            {
                Log.Error($"SSL certificate of controller '{controllerUrl}' was not accepted even with the next CA. Details: {e.Message}");
                throw new ErrorMessageException(DisplayMessages.InvalidCertificateError, reconnect: true);
            }
            catch (HttpException e)
            {
                // A status below 500 means the host answered but rejected the request, for example
                // 404, so the message is NotAController. A status of 500 or above, for example
                // 503, becomes InternalError.
                if (e.StatusCode < HttpResponseCode.ServerInternalError)
                {
                    Log.Error($"Request to controller '{_controllerUrl}' during provider name retrieval has been rejected with {e.StatusCode}.");
                    throw new ErrorMessageException(DisplayMessages.NotAController, reconnect: false);
                }
                Log.Error(
                    $"Request to controller '{controllerUrl}' during CA certificate retrieval." +
                    $" Reason: (HTTP {e.StatusCode}) {e.Message}");
                throw new ErrorMessageException(DisplayMessages.InternalError, reconnect: false);
            }
            catch (IOException e)
            {
                // The IOException text is shown to the user as it is.
                Log.Error($"First connection to controller '{controllerUrl}' has failed. Details: {e.Message}");
                throw new ErrorMessageException(e.Message, reconnect: false);
            }
        }

        /// <inheritdoc/>
        public void Login(LoginData loginData, AuthenticationDisplayMessages displayMessages)
        {
            // At this point only the controller URL is required. The identity provider and device
            // info are taken from loginData on the next lines, so the later checkAll validations
            // pass.
            IsOperationValid();

            _identityProvider = loginData.IdentityProvider;
            _deviceInfo = loginData.DeviceInfo;
            Log.Info($"Logging in using '{_identityProvider.Name}'.");

            try
            {
                // Each step throws on failure, so a failed claims request skips the entitlement
                // and VPN steps, and a failed entitlement request skips the VPN step.
                LoginController(loginData, displayMessages);
                RetrieveEntitlementToken(loginData);
                UpdateVpnToken();
                Log.Debug($"Successfully retrieved all tokens during login.");
            }
            catch (ErrorMessageException)
            {
                Log.Debug($"Failed to login.");
                CleanLoginTokens();
                throw;
            }
            catch (ApiVersionIncompatibleException e)
            {
                Log.Error($"Incompatible API version with controller '{_controllerUrl}' on login. Details: {e.Message}]");
                CleanLoginTokens();
                throw new ErrorMessageException(DisplayMessages.ApiIncompatibleError, reconnect: false);
            }
            catch (HttpSeeOtherException e)
            {
                Log.Info($"Redirection to an external identity provider is received. URL: {e.Location}");

                // The identity provider receives the external redirect location and the exception
                // is rethrown for the caller. Tokens are cleared so that a later Login call starts
                // fresh.
                _identityProvider.SeeOther(e.Location);
                CleanLoginTokens();
                throw;
            }
            catch (OnBoardingOtpException)
            {
                // The caller is expected to collect an OTP and call ValidateOnBoardingOtp, which
                // reuses the identity provider and device info stored above.
                Log.Info($"Two factor authentication required for on-boarding.");

                CleanLoginTokens();
                throw;
            }
            catch (CertificateInvalidException e)
            {
                Log.Error($"SSL certificate of controller '{_controllerUrl}' is not accepted. Reason: {e.Message}");
                CleanLoginTokens();
                // This is reached when LoginController rethrows a certificate failure because CA
                // migration failed, or when the retry after migration fails.
                throw new ErrorMessageException(e.Message, reconnect: false);
            }
        }

        /// <summary>
        /// Requests the claims token and maps each failure either to ErrorMessageException or to
        /// the exception types that Login handles itself.
        /// </summary>
        private void LoginController(LoginData loginData, AuthenticationDisplayMessages authenticationDisplayMessage)
        {
            Log.Info($"Authenticating for the first time. {loginData.IdentityProviderName}");

            // Refresh things as login might be called again after the user clicked "Back"-button on external authentication,
            // changed some data on the previous page, and pressed "Continue" again.
            _certificateProvider.CleanLoginTokens();

            try
            {
                // A password warning in the response is added to loginData.Consumables, and the
                // list is created first if it is null.
                var postAuthenticationResponse = _controllerApi.UpdateClaimsToken(loginData.DeviceInfo, loginData.IdentityProvider);

                if (postAuthenticationResponse.PasswordWarning != null)
                {
                    if (loginData.Consumables == null)
                        loginData.Consumables = new List<IConsumable>();

                    loginData.Consumables.Add(new PasswordWarningConsumable(
                        postAuthenticationResponse.PasswordWarning.Message,
                        postAuthenticationResponse.PasswordWarning.Expires)
                    );
                }
            }
            catch (CertificateInvalidException)
            {
                // The claims request is retried once after moving to the next CA. An exception
                // from this retry is thrown inside a catch block, so the catch clauses below do
                // not see it and it reaches Login's handlers unmapped.
                if (!_controllerApi.MigrateNextCaCertificate(_controllerUrl))
                    throw;

                _controllerApi.UpdateClaimsToken(loginData.DeviceInfo, loginData.IdentityProvider);
            }
            catch (HttpSeeOtherException)
            {
                /* external authentication redirect */
                throw;
            }
            catch (HttpNotAcceptableException e)
            {
                // HTTP 406 Not Acceptable is treated as an API version mismatch, which Login turns
                // into ApiIncompatibleError.
                throw new ApiVersionIncompatibleException(e.Message, e);
            }
            catch (IOException e)
            {
                Log.Error($"Connection to controller '{_controllerUrl}' during login has failed. Reason: {e.Message}");
                throw new ErrorMessageException(e.Message, reconnect: false);
            }
            catch (HttpUnauthorizedException)
            {
                Log.Warn($"Authentication to '{_controllerUrl}' failed on first login.");
                Log.Warn(authenticationDisplayMessage.AuthenticationFailed);
                // Wrong credentials get reconnect true, so the user can try again.
                throw new ErrorMessageException(authenticationDisplayMessage.AuthenticationFailed, reconnect: true);
            }
            catch (HttpPreconditionFailedException e)
            {
                // The 412 body is parsed as an on-boarding error. If an OTP is required,
                // OnBoardingOtpException carries the controller's OTP message; any other
                // on-boarding failure becomes OnBoardingFailedError.
                var onBoardingError = Serializer.ToObject<OnBoardingRestErrorContract>(e.Body);
                if (onBoardingError.OtpRequired)
                {
                    throw new OnBoardingOtpException { OtpMessage = onBoardingError.OtpMessage };
                }
                Log.Warn($"On-boarding failed on the controller '{_controllerUrl}'. " + onBoardingError.Message);
                throw new ErrorMessageException(DisplayMessages.OnBoardingFailedError, reconnect: false);
            }
            catch (HttpException e)
            {
                Log.Error(
                    $"Request to controller '{_controllerUrl}' during login has been rejected. " +
                    $"Reason: (HTTP {e.StatusCode}) {e.Message}");
                throw new ErrorMessageException(DisplayMessages.InternalError, reconnect: false);
            }
            catch (CryptographicException e)
            {
                // The cryptography error text is shown directly, with reconnect false.
                throw new ErrorMessageException(e.Message, false);
            }
            catch (ArgumentException e)
            {
                // The argument error detail is appended to the contact-administrator message, and
                // reconnect is allowed.
                throw new ErrorMessageException($"{DisplayMessages.PleaseContactYourAdministrator} ({e.Message})", true);
            }
            catch (FormatException e)
            {
                Log.Error($"JSON parsing error. {e}");
                throw new ErrorMessageException(DisplayMessages.PleaseContactYourAdministrator, true);
            }
        }

        /// <inheritdoc/>
        public void RetrieveEntitlementToken(LoginData loginData)
        {
            // This method needs the full login state, so it can only run after Login has stored
            // the identity provider and device info.
            IsOperationValid(true);

            try
            {
                Log.Info("Getting entitlement tokens for the first time.");
                var authorizationData = _controllerApi.UpdateEntitlementTokens();
                // Receiving zero tokens counts as a login failure. The message of the day is only
                // processed when at least one token was received.
                if (authorizationData.Tokens.Count > 0)
                {
                    Log.Debug("Successfully retrieved entitlement token(s) during login.");
                    ParseMotd(loginData, authorizationData);
                }
                else
                {
                    Log.Info("No entitlement token could be retrieved during login.");
                    // This exception is not an IOException, HttpException or FormatException, so
                    // it passes through the catches below unchanged.
                    throw new ErrorMessageException(DisplayMessages.NoEntitlementToken, reconnect: false);
                }
            }
            catch (IOException e)
            {
                Log.Error($"Retrieving new entitlement token from '{_controllerUrl}' during login has failed. Reason: {e.Message}");
                throw new ErrorMessageException(e.Message, reconnect: false);
            }
            catch (HttpLicenseException)
            {
                Log.Warn($"The user license limit has been reached on the controller '{_controllerUrl}'.");
                throw new ErrorMessageException(DisplayMessages.LicenseError, reconnect: false);
            }
            catch (HttpException e)
            {
                Log.Error(
                    $"Retrieving entitlement token from controller '{_controllerUrl}' during login has been rejected. " +
                    $"Reason: (HTTP {e.StatusCode}) {e.Message}");
                throw new ErrorMessageException(e.Message, reconnect: false);
            }
            catch (FormatException e)
            {
                Log.Error($"JSON parsing error. {e}");
                throw new ErrorMessageException(DisplayMessages.PleaseContactYourAdministrator, true);
            }
        }

        private void ParseMotd(LoginData loginData, AuthorizationData authorizationData)
        {
            // A null or empty message of the day adds nothing. Otherwise a full-screen consumable
            // is added after any password warning that LoginController added earlier.
            if (!string.IsNullOrEmpty(authorizationData.MessageOfTheDay))
            {
                if (loginData.Consumables == null)
                {
                    loginData.Consumables = new List<IConsumable>();
                }

                loginData.Consumables.Add(MotdConsumable.GetFullScreen(authorizationData.MessageOfTheDay));
            }
        }

        private void UpdateVpnToken()
        {
            IsOperationValid(true);

            try
            {
                Log.Info("Updating vpn certificate.");
                // A false result, without any exception, is reported as LoginFailed.
                if (_controllerApi.UpdateVpnCertificate(_controllerUrl))
                {
                    Log.Debug($"Successfully retrieved vpn certificate during login.");
                }
                else
                {
                    Log.Info($"Vpn certificate could not be retreived during login.");
                    throw new ErrorMessageException(DisplayMessages.LoginFailed, reconnect: false);
                }
            }
            catch (IOException e)
            {
                Log.Error($"Retrieving vpn certificate from controller '{_controllerUrl}' during login has failed. Reason: {e.Message}");
                throw new ErrorMessageException(e.Message, reconnect: false);
            }
            catch (HttpException e)
            {
                Log.Error(
                    $"Retrieving vpn certificate from controller '{_controllerUrl}' during login has been rejected. " +
                    $"Reason: (HTTP {e.StatusCode}) {e.Message}");
                throw new ErrorMessageException(e.Message, reconnect: false);
            }
        }

        /// <inheritdoc/>
        public void ValidateOnBoardingOtp(IOtpSeed seed, string otp, ref bool canceled)
        {
            // This method is used after Login threw OnBoardingOtpException. The identity provider
            // and device info are still set then, because CleanLoginTokens does not clear them.
            IsOperationValid(true);

            Log.Info("Sending on-boarding OTP to controller.");

            try
            {
                // For a push OTP that asks for the password, the saved credential password
                // replaces the otp argument.
                if (seed is PushOtp pushOtp && pushOtp.SendPassword && _identityProvider is CredentialProvider credentialProvider)
                {
                    // Use saved credentials
                    otp = credentialProvider.Credentials.Password;
                }

                // State only exists for a RadiusChallenge seed. The timeout is 0 when the seed is
                // not an OtpSeedWithTimeout.
                var state = (seed as RadiusChallenge)?.State;
                var authenticationResponse = _controllerApi.CoreApi.OnBoardWithOtp(_identityProvider, _deviceInfo, otp, state, (seed as OtpSeedWithTimeout)?.Timeout ?? 0);

                // The key includes the device id. It is null when the identity provider gives no
                // identifier.
                var cookieKey = ControllerOnBoarding.DistinguishedOnBoardingCookieKey(
                    _certificateProvider.CaCertificate, _identityProvider, _deviceInfo, includeDeviceId: true
                );
                // Because canceled is a ref parameter, this check reads the caller's own variable,
                // not a copy made when the call started.
                if (canceled)
                {
                    // The user canceled the OTP while the on-boarding request was still running. The authentication
                    // response is discarded, but the on-boarding cookie is kept for the next attempt when it has a key.

                    Log.Info($"On-boarding with OTP succeeded but the user had canceled the OTP. Discarding the authentication" +
                             $" response but storing the on-boarding cookie.");
                    if (cookieKey != null)
                    {
                        _secureStorage.StoreOnBoardingCookie(cookieKey, authenticationResponse.OnBoardingCookie);
                    }
                    return;
                }

                Log.Info($"Successfully on-boarded with OTP.");
                // The cookie key, which may be null, is passed along with the response for
                // post-authentication handling.
                _controllerApi.HandlePostAuthentication(authenticationResponse, cookieKey);
            }
            catch (IOException e)
            {
                Log.Error($"Connection to controller during on-boarding OTP authentication has failed. Reason: {e.Message}");
                throw new ErrorMessageException(e.Message, reconnect: false);
            }
            catch (HttpException e) when (!(e is HttpPreconditionFailedException))
            {
                // The exception filter lets HttpPreconditionFailedException propagate unmapped.
                // The controller's error message is only read from the body of a 401 response.
                string onBoardingErrorMessage = null;
                if (e.StatusCode == HttpResponseCode.NotAuthorized)
                {
                    onBoardingErrorMessage = Serializer.ToObject<ControllerErrorContract>(e.Body).Message;
                }
                if (!string.IsNullOrEmpty((seed as RadiusChallenge)?.State))
                {
                    // A timed out Radius OTP session is reported either as 401 or as 500.
                    if (e.StatusCode == HttpResponseCode.NotAuthorized ||
                        e.StatusCode == HttpResponseCode.ServerInternalError)
                    {
                        // The controller's message is carried along so the caller can start a new
                        // Radius challenge.
                        throw new RadiusReinitializeException(e, onBoardingErrorMessage);
                    }
                }

                Log.Error($"Request to controller during on-boarding OTP authentication has been rejected. " +
                          $"Reason: (HTTP {e.StatusCode}) {e.Message}");
                // One flag drives both the message choice and the last argument. For example, an
                // invalid-input status with a push seed gives AdditionalAuthenticationFailed, and
                // any other status gives InternalError.
                var isInvalidOtp = Http.HttpResponseCode.IsHttpErrorInvalidInput(e.StatusCode);
                throw new ErrorMessageException(
                    ControllerOtp.GetOtpErrorMessage(
                        seed is PushOtp,
                        seed is FIDO2Otp,
                        isGlobal: isInvalidOtp
                    ),
                    onBoardingErrorMessage,
                    isInvalidOtp
                );
            }
            catch (ArgumentException e)
            {
                throw new ErrorMessageException($"{DisplayMessages.PleaseContactYourAdministrator} ({e.Message})", true);
            }
            catch (FormatException e)
            {
                Log.Error($"JSON parsing error. {e}");
                throw new ErrorMessageException(DisplayMessages.PleaseContactYourAdministrator, true);
            }
        }

        /// <inheritdoc/>
        public IOtpSeed InitializeOnBoardingOtpSeed()
        {
            // The stored URL, device info and identity provider are passed as they are, with no
            // IsOperationValid check.
            return _controllerApi.InitializeOnBoardingOtpSeed(_controllerUrl, _deviceInfo, _identityProvider);
        }

        /// <inheritdoc/>
        public List<IdentityProvider> GetProviders()
        {
            try
            {
                // The URL comes from SetNewController, and this method does not validate it first.
                // Only HttpException is mapped here; other exceptions reach the caller unchanged.
                var identityProviders = _controllerApi.RetrieveProviderNames(_controllerUrl);
                // The names are extracted only for the log line. The provider list is returned
                // unchanged.
                var providerNames = identityProviders.Select(name => name.Name);
                Log.Info($"Provider names: {providerNames.ToArrayString()}");
                return identityProviders;
            }
            catch (HttpException e)
            {
                // The same split as in SetNewController: below 500 means NotAController, and 500
                // or above means InternalError.
                if (e.StatusCode < HttpResponseCode.ServerInternalError)
                {
                    Log.Error($"Request to controller '{_controllerUrl}' during provider name retrieval has been rejected with {e.StatusCode}.");
                    throw new ErrorMessageException(DisplayMessages.NotAController, reconnect: false);
                }
                Log.Error(
                    $"Request to controller '{_controllerUrl}' during provider name retrieval." +
                    $" Reason: (HTTP {e.StatusCode}) {e.Message}");
                throw new ErrorMessageException(DisplayMessages.InternalError, reconnect: false);
            }
        }

        /// <inheritdoc/>
        public IdentityProvider FetchIdentityProviderById(Guid id)
        {
            // The lookup is delegated to ControllerApi and does not use this class's state.
            return _controllerApi.FetchIdentityProviderById(id);
        }

        /// <inheritdoc/>
        public IdentityProvider FetchIdentityProviderByName(string name)
        {
            return _controllerApi.FetchIdentityProviderByName(name);
        }

        /// <inheritdoc/>
        public void StoreClientCertificate()
        {
            // The client certificate is stored under the current controller URL.
            // RemoveClientCertificate below uses the same URL.
            _certificateProvider.StoreClientCertificate(_controllerUrl);
        }

        /// <inheritdoc/>
        public void RemoveClientCertificate()
        {
            _certificateProvider.RemoveClientCertificate(_controllerUrl);
        }
    }

    /// <summary>
    /// Builds the keys under which on-boarding cookies are kept in secure storage, scoped by CA
    /// certificate, identity provider and, optionally, device.
    /// </summary>
    public static class ControllerOnBoarding
    {
        public static string DistinguishedOnBoardingCookieKey(string caCertificate, IdentityProvider provider, DeviceInfo deviceInfo, bool includeDeviceId = true)
        {
            // If the provider gives a null or empty identifier, the result is null, and callers
            // then skip storing the cookie.
            var identifier = provider.CreateDistinguishedOnBoardingCookieKey();
            if (string.IsNullOrEmpty(identifier))
                return null;

            var prefix = GetOnBoardingPrefix(caCertificate);
            if (!includeDeviceId)
                return $"{prefix}-{identifier}";
            return $"{prefix}-{identifier}-{deviceInfo.DeviceId}";
        }

        public static string GetOnBoardingPrefix(string caCertificate)
        {
            var sha256 = TrustCertificateLoginHandler.RetrieveCertificateInfo(caCertificate, CertificateInfoType.FingerprintSha256);
            // The SHA-256 fingerprint is lowercased and a colon is placed after every pair of
            // characters except the last. For example, "AB12CD" becomes
            // "onboardingcookie-ab:12:cd".
            return ("onboardingcookie-" + Regex.Replace(sha256.ToLower(), "(..(?!$))", "$1:"));
        }
    }

    public static class ControllerOtp
    {
        /// <summary>
        /// Retrieves the error message to display for a failed OTP authentication.
        /// </summary>
        public static string GetOtpErrorMessage(bool isPush, bool isFIDO2, bool isGlobal)
        {
            // A non-global failure gives InternalError. A global failure gives
            // AdditionalAuthenticationFailed for push or FIDO2 and InvalidOtp otherwise. The
            // non-short-circuit | gives the same result as || here.
            var errorMessage = DisplayMessages.InvalidOtp;
            if (!isGlobal)
            {
                errorMessage = DisplayMessages.InternalError;
            }
            else if (isPush | isFIDO2)
            {
                errorMessage = DisplayMessages.AdditionalAuthenticationFailed;
            }
            return errorMessage;
        }
    }
}
