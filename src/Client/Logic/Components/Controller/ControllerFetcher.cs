/*
 * Maps each controller operation to one REST call on an injected IRestFetcher, using a location
 * string of the form "METHOD:path". Calls that need identity carry an Authorization header:
 * "Bearer " followed by the Base64 of the UTF-8 JSON of an AuthTokenContract holding the claims
 * token. Responses are deserialized into contracts and turned into domain objects, with claims
 * tokens going through TokenParser and OTP seeds through the ToSeed extension. A not-acceptable
 * HTTP reply becomes ControllerApiVersionIncompatibleException carrying the parsed error body. The
 * only mutable state is a flag set when POST-based OTP initialization is refused; after that, the
 * instance uses the GET form directly. Disposing the fetcher disposes the underlying REST fetcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Controller.Contracts.Error;
using Shared.Client.Logic.Components.Controller.Exceptions;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Tokens;
using Shared.Client.Tokens.Contracts;
using Shared.Communication.Rpc.Fetcher.Factory;
using Shared.Debug;
using Shared.Http;
using Shared.Http.Exceptions;
using Shared.Utility.Json;

namespace Shared.Client.Logic.Components.Controller
{
    /// <summary>
    /// Passed to the REST fetcher as a header object; its one property carries the complete bearer
    /// string built by CreateAuthorizationBearer.
    /// </summary>
    public class AuthorizationHeader
    {
        public string Authorization { set; get; }
    }

    public class ControllerFetcher : IControllerFetcher
    {
        // URI to POST for authentication response
        private const string UriAuthentication = @"/authentication/";

        // URI to GET refreshed claims token
        private const string UriAuthenticationRefresh = @"/authentication/refresh-token";

        // URI to INITIALIZE OTP seed
        private const string UriInitializeOtpSeedGet = @"/authentication/otp/initialize/?provider_id={0}";
        /// <summary>
        /// The POST form sends the provider id and password in the body. The older GET form,
        /// formatted from the constant above, sends only the provider id in the query string.
        /// </summary>
        private const string UriInitializeOtpSeedPost = @"/authentication/otp/initialize/";

        // URI to POST for OTP authentication claims token
        private const string UriOtpAuthentication = "/authentication/otp/";

        // URIs to POST for on-boarding OTP seed and authentication
        private const string UriInitializeOnBoardingOtpSeed = @"/authentication/on-boarding/otp/initialize/";
        /// <summary>
        /// Both on-boarding endpoints are called without an Authorization header; only the
        /// authentication contract built from the device info identifies the caller.
        /// </summary>
        private const string UriOnBoardingOtpAuthentication = "/authentication/on-boarding/otp/";

        // URI to GET entitlement token
        private const string UriAuthorization = "/authorization/";

        // URI to POST password
        private const string UriEnterPassword= @"/authentication/enter-password";

        // URI to POST sign vpn certificate
        private const string UriSignCertificate = @"/certificate-authority/csr/client/";

        // URI to GET ca certificate
        private const string UriCaCertificate = @"/certificate-authority/ca/";

        // URI to GET next ca certificate
        private const string UriNextCaCertificate = @"/certificate-authority/ca/next";
        
        // URI to GET provider names
        private const string UriProviderNames = @"/identity-providers/";
        /// <summary>
        /// The provider GUID is appended to this path after escaping, whereas lookups by name
        /// append the escaped name to the plain providers path.
        /// </summary>
        private const string UriProviderNamesId = @"/identity-providers/by-id/";
        
        // URI to GET device scripts
        private const string UriDeviceScriptsDownload = "/device-scripts/download";

        // Legacy controller state - used to handle breaking API changes
        private bool _oldController;

        /// <summary>
        /// Owned by this instance and disposed with it; every request in this class goes through
        /// it.
        /// </summary>
        private readonly IRestFetcher _fetcher;

        public ControllerFetcher(IRestFetcher fetcher)
        {
            _fetcher = fetcher;
        }

        public void Dispose()
        {
            _fetcher?.Dispose();
        }

        /// <summary>
        /// The untrusted token is serialized into the contract only when one is supplied. Otherwise
        /// the contract holds just the claims token, so the same helper serves both Authorize and
        /// the plain authenticated calls.
        /// </summary>
        private static AuthorizationHeader CreateAuthorizationHeader(ClaimsToken claimsToken, UntrustedClaimsToken untrustedClaimsToken = null)
        {
            AuthTokenContract claimsTokenContract;
            if (untrustedClaimsToken != null)
            {
                claimsTokenContract = new AuthTokenContract
                {
                    ClaimsToken = claimsToken.Token,
                    UntrustedClaimsToken = TokenParser.CreateUntrustedClaimsToken(untrustedClaimsToken),
                };
            }
            else
            {
                claimsTokenContract = new AuthTokenContract { ClaimsToken = claimsToken.Token };
            }

            return new AuthorizationHeader { Authorization = CreateAuthorizationBearer(claimsTokenContract) };
        }

        /// <summary>
        /// Serializes the contract to JSON, encodes it as UTF-8 and Base64-encodes the bytes, so
        /// the header value is "Bearer " plus ASCII-only text. The controller must decode it in the
        /// reverse order.
        /// </summary>
        private static string CreateAuthorizationBearer(AuthTokenContract claimsTokenContract)
        {
            var claimsTokenJsonString = claimsTokenContract.ToJson();
            var authorizationBytes = Encoding.UTF8.GetBytes(claimsTokenJsonString);
            return "Bearer " + Convert.ToBase64String(authorizationBytes);
        }
        
        /// <summary>
        /// Wraps a single header in a one-element array. A null header becomes a null array, not an
        /// empty one, so unauthenticated calls such as GetClaimsToken without a token send no
        /// headers.
        /// </summary>
        private TOut Request<TOut, TIn>(string location, TIn data, object header, int extraTimeout = 0) where TOut : new()
        {
            return Request<TOut, TIn>(location, data, header != null ? new[] { header } : null, extraTimeout);
        }

        /// <summary>
        /// extraTimeout is handed to the REST fetcher unchanged. Only the not-acceptable exception
        /// is translated; other HTTP exceptions, such as not-found or not-allowed, reach the
        /// callers, which catch them where they have a fallback.
        /// </summary>
        private TOut Request<TOut, TIn>(string location, TIn data, object[] headers = null, int extraTimeout = 0) where TOut : new()
        {
            try
            {
                return _fetcher.Fetch<TOut, TIn>(location, data, headers, extraTimeout);
            }
            catch (HttpNotAcceptableException e)
            { //Validate http body and translate body to correct api error
                // Parses the error body so the thrown exception carries the controller's error
                // contract, which ControllerCoreApi reads for the version to retry with.
                var errorContract = ControllerErrorContract.TranslateControllerHttpBody(e.Body);
                throw new ControllerApiVersionIncompatibleException(e.Message, e, errorContract);
            }
        }

        /// <summary>
        /// Always a POST. The claims token string is parsed into a ClaimsToken, and the other
        /// response fields are copied into AuthenticationResponse in constructor order.
        /// </summary>
        private AuthenticationResponse RequestAuthenticationResponse<TContract>(TContract authenticationContract, AuthorizationHeader authorizationHeader, string location, int extraTimeout = 0)
        {
            var authenticationResponse = Request<AuthenticationResponseContract, TContract>($"POST:{location}", authenticationContract, authorizationHeader, extraTimeout);

            return new AuthenticationResponse(
                TokenParser.ParseClaimsToken(authenticationResponse.ClaimsToken),
                authenticationResponse.OnDemandClaims,
                authenticationResponse.DeviceScriptChecksums,
                authenticationResponse.OnBoardingCookie,
                authenticationResponse.DnsServers,
                authenticationResponse.DnsSearchDomains,
                authenticationResponse.FipsEnabled,
                authenticationResponse.BlockLocalDnsRequests,
                authenticationResponse.PasswordWarning,
                authenticationResponse.InactivityTimeoutMinutes);
        }
        
        /// <summary>
        /// Tries the POST endpoint first. A not-allowed reply marks the controller as old and falls
        /// back to GET, and later calls on this instance skip straight to GET.
        /// </summary>
        public IOtpSeed InitializeOtpSeed(ClaimsToken claimsToken, Guid providerId, string password)
        {
            // The flag is never reset, so once it is set every later OTP initialization on this
            // fetcher uses the GET form.
            if (_oldController)
            {
                return OldInitializeOtpSeed(claimsToken, providerId, password);
            }
            
            Log.Trace("[InitializeOtpSeed]");
            var authorizationHeader = CreateAuthorizationHeader(claimsToken);

            try
            {
                var otpInitializationResponse = Request<OtpInitializationResponseContract, object>(
                    $"POST:{UriInitializeOtpSeedPost}",
                    new OtpInitializeRequestContract
                    {
                        UserPassword = password,
                        ProviderId = providerId.ToString()
                    },
                    authorizationHeader);
                return otpInitializationResponse.ToSeed();
            }
            catch (HttpNotAllowedException)
            {
                // This happens when the controller is old
                _oldController = true;
            }
  
            // This point is reached only after the not-allowed catch, because a successful POST
            // has already returned inside the try.
            Log.Info("OTP initialization with POST is not supported on this controller. Will try GET.");
                
            return OldInitializeOtpSeed(claimsToken, providerId, password);
        }

        private IOtpSeed OldInitializeOtpSeed(ClaimsToken claimsToken, Guid providerId, string password)
        {
            Log.Trace("[InitializeOtpSeed]");
            var authorizationHeader = CreateAuthorizationHeader(claimsToken);
            // The provider GUID is formatted into the query string; the request has no body and
            // carries only the bearer header.
            var otpInitializationResponse = Request<OtpInitializationResponseContract, object>($"GET:{string.Format(UriInitializeOtpSeedGet, providerId)}", null, authorizationHeader);
            return otpInitializationResponse.ToSeed();
        }

        public AuthenticationResponse GetClaimsToken(IdentityProvider provider, DeviceInfo deviceInfo, ClaimsToken claimsToken, string onBoardingCookie)
        {
            Log.Debug($"[GetClaimsToken: credentials '{provider}']");

            // The cookie overwrites whatever the provider put in the contract, and a null cookie
            // is passed through as null.
            var loginContract = provider.CreateAuthenticationContract(deviceInfo);
            loginContract.OnBoardingCookie = onBoardingCookie;
            AuthorizationHeader header = null;
            // Without an existing claims token the header stays null, and the login is sent with
            // no Authorization header.
            if (claimsToken != null)
            {
                header = CreateAuthorizationHeader(claimsToken);
            }

            return RequestAuthenticationResponse(loginContract, header, UriAuthentication);
        }

        public ClaimsToken RefreshClaimsToken(ClaimsToken claimsToken)
        {
            Log.Debug("[RefreshClaimsToken]");
            var authorizationHeader = CreateAuthorizationHeader(claimsToken);

            // The authentication response contract is reused for the reply, but only its
            // ClaimsToken field is read.
            var refreshedToken = Request<AuthenticationResponseContract, AuthTokenContract>(
                $"GET:{UriAuthenticationRefresh}",
                null, authorizationHeader);

            return TokenParser.ParseClaimsToken(refreshedToken.ClaimsToken);
        }

        public AuthorizationData Authorize(ClaimsToken claimsToken, UntrustedClaimsToken untrustedClaimsToken = null)
        {
            Log.Debug($"[GetEntitlementToken: claimsToken '{claimsToken}', '{untrustedClaimsToken}']");
            // The only call that puts an untrusted claims token into the header alongside the
            // claims token.
            var authorizationHeader = CreateAuthorizationHeader(claimsToken, untrustedClaimsToken);
            var entitlementResponse = Request<AuthorizationResponseContract, AuthTokenContract>($"GET:{UriAuthorization}", null, authorizationHeader);

            return TokenParser.ParseAuthorizationData(entitlementResponse);
        }

        public IOtpSeed InitializeOnBoardingOtpSeed(IdentityProvider provider, DeviceInfo deviceInfo)
        {
            Log.Trace("[InitializeOnBoardingOtpSeed]");
            var authenticationContract = provider.CreateAuthenticationContract(deviceInfo);
            var otpInitializationResponse = Request<OtpInitializationResponseContract, LoginContract>($"POST:{UriInitializeOnBoardingOtpSeed}", authenticationContract);

            return otpInitializationResponse.ToSeed();
        }

        public AuthenticationResponse OnBoardWithOtp(IdentityProvider provider, DeviceInfo deviceInfo, string otp, string onBoardingRadiusState, int extraTimeout)
        {
            Log.Trace("[OnBoardWithOtp]");
            var authenticationContract = provider.CreateAuthenticationContract(deviceInfo);
            // The OTP and the RADIUS state returned by InitializeOnBoardingOtpSeed are added to
            // the login contract and posted to the on-boarding OTP endpoint.
            authenticationContract.Otp = new OnBoardingOtp
                                         {
                                             Otp = otp,
                                             State = onBoardingRadiusState,
                                         };
            return RequestAuthenticationResponse(authenticationContract, null, UriOnBoardingOtpAuthentication, extraTimeout);
        }

        public ClaimsToken GetOtpAuthenticationClaimsToken(ClaimsToken claimsToken, OtpRequestInformation info)
        {
            Log.Debug($"[GetOtpAuthenticationClaimsToken: '{info}']");
            var authorizationHeader = CreateAuthorizationHeader(claimsToken);
            OtpContract otpContract;
            // A non-empty State means the user is answering a RADIUS challenge, so the subclass
            // that also carries State is sent. For example, State "abc" produces
            // RadiusOtpContract, while a null or empty State produces a plain OtpContract.
            if (!string.IsNullOrEmpty(info.State))
            {
                otpContract = new RadiusOtpContract
                             {
                                 ClaimSuffix = info.RemedyProperties.ClaimSuffix,
                                 Otp = info.Otp,
                                 ProviderId = info.RemedyProperties.ProviderId,
                                 State = info.State
                             };
            }
            else
            {
                otpContract = new OtpContract
                             {
                                 ClaimSuffix = info.RemedyProperties.ClaimSuffix,
                                 Otp = info.Otp,
                                 ProviderId = info.RemedyProperties.ProviderId
                             };
            }

            // info.Timeout is passed as extra request timeout. Only the parsed claims token is
            // returned, and the other AuthenticationResponse fields are discarded.
            return RequestAuthenticationResponse(otpContract, authorizationHeader, UriOtpAuthentication, info.Timeout).ClaimsToken;
        }

        public ClaimsToken GetEnterPasswordClaimsToken(ClaimsToken claimsToken, EnterPasswordInfo info)
        {
            Log.Debug($"[GetEnterPasswordClaimsToken: '{info}']");
            var authorizationHeader = CreateAuthorizationHeader(claimsToken);
            var enterPasswordContract = new EnterPasswordContract
                                       {
                                           ClaimSuffix = info.RemedyProperties.ClaimSuffix,
                                           SamlResponse = info.SamlToken,
                                           SignedData = info.SignedData,
                                           Password = info.Password,
                                           ProviderId = info.RemedyProperties.ProviderId != Guid.Empty ? info.RemedyProperties.ProviderId.ToString() : null
                                       };
            return RequestAuthenticationResponse(enterPasswordContract, authorizationHeader, UriEnterPassword).ClaimsToken;
        }

        public string SignVpnCertificate(ClaimsToken claimsToken, string publicKey)
        {
            Log.Debug($"[SignVpnCertificate: claimsToken '{claimsToken}', publicKey '{publicKey}']");
            var authorizationHeader = CreateAuthorizationHeader(claimsToken);
            var publicKeyContract = new PublicKeyContract { PublicKey = publicKey };

            return Request<CertificateContract, PublicKeyContract>($"POST:{UriSignCertificate}", publicKeyContract, authorizationHeader).Certificate;
        }

        public string GetCaCertificate()
        {
            Log.Debug("[GetCaCertificate]");

            // Requested with no headers at all, so the current CA can be fetched before the client
            // has a claims token.
            var caCert = Request<CertificateContract, object>($"GET:{UriCaCertificate}", null);
            
            return caCert.Certificate;
        }

        public string GetNextCaCertificate(ClaimsToken claimsToken)
        {
            Log.Debug("[GetNextCaCertificate]");
            var authorizationHeader = CreateAuthorizationHeader(claimsToken);

            // Unlike the current CA, the next CA certificate requires a claims token.
            var caCert = Request<CertificateContract, object>($"GET:{UriNextCaCertificate}", null, authorizationHeader);
            
            return caCert.Certificate;
        }

        public List<IdentityProvider> GetProviderNames()
        {
            Log.Debug("[GetProviderNames]");
            
            // Passes an explicit empty header array rather than null, which selects the array
            // overload of Request and sends no headers.
            var providers = Request<ProviderNamesContract, object>($"GET:{UriProviderNames}", null, new object[0]);

            var identityProviders = new List<IdentityProvider>();
            // A null response yields an empty list. Entries for which
            // CreateDefaultProviderFromType returns null are left out of the list.
            if (providers != null)
            {
                identityProviders.AddRange(providers.Data.Select(provider => IdentityProvider.CreateDefaultProviderFromType(provider.Name, provider.DisplayName, provider.Default, provider.Type, provider.RedirectUrl))
                                                    .Where(defaultProvider => defaultProvider != null));
            }

            return identityProviders;
        }

        public IdentityProvider GetProviderByName(string name)
        {
            try
            {
                // The name is percent-escaped, so "My IdP" is requested as "My%20IdP". A not-found
                // reply and a null body both produce null, so callers cannot tell them apart.
                var provider = Request<ProviderNameObject, object>($"GET:{UriProviderNames}{Uri.EscapeDataString(name)}", null, new object[0]);
                if (provider == null)
                {
                    return null;
                }

                return IdentityProvider.CreateDefaultProviderFromType(provider.Name, provider.DisplayName, provider.Default, provider.Type, provider.RedirectUrl);
            }
            catch (HttpNotFoundException)
            {
                return null;
            }
        }

        public IdentityProvider GetProviderById(Guid id)
        {
            try
            {
                var provider = Request<ProviderNameObject, object>($"GET:{UriProviderNamesId}{Uri.EscapeDataString(id.ToString())}", null, new object[0]);
                if (provider == null)
                {
                    return null;
                }

                // Unlike the lookup by name, this passes the requested GUID to the factory method
                // along with the response fields.
                return IdentityProvider.CreateDefaultProviderFromType(provider.Name, provider.DisplayName, provider.Default, provider.Type, provider.RedirectUrl, id);
            }
            catch (HttpNotFoundException)
            {
                return null;
            }
        }

        public List<DeviceScriptFileContract> DownloadScripts(ClaimsToken claimsToken, IEnumerable<string> scriptsToDownload)
        {
            Log.Debug("[DownloadScripts]");
            var authorizationHeader = CreateAuthorizationHeader(claimsToken);

            var scripts = Request<DeviceScriptFilesContract, object>(
                $"GET:{UriDeviceScriptsDownload}?name={string.Join("&name=", scriptsToDownload.Select(WebUtility.UrlEncode))}",
                null, authorizationHeader);

            return scripts.Data;
        }
    }

    static class OtpSeedContractExtension
    {
        /// <summary>
        /// Chooses the seed type by an exact, case-sensitive match on the contract's Type string,
        /// and copies into the seed only the fields that type uses.
        /// </summary>
        internal static IOtpSeed ToSeed(this OtpInitializationResponseContract otpInitializationResponseContract)
        {
            switch (otpInitializationResponseContract.Type)
            {
                case "Secret":
                    Log.Info("New OTP Secret is received.");
                    return new SecretOtp(otpInitializationResponseContract.Secret, otpInitializationResponseContract.Barcode, otpInitializationResponseContract.OtpAuthUrl);
                case "RadiusChallenge":
                    Log.Info($"Radius Challenge received. Message: {otpInitializationResponseContract.ResponseMessage}");
                    return new RadiusChallenge(otpInitializationResponseContract.ResponseMessage, otpInitializationResponseContract.State, otpInitializationResponseContract.Timeout);
                case "Push":
                    Log.Info("Push OTP received.");
                    return new PushOtp(otpInitializationResponseContract.SendPassword, otpInitializationResponseContract.Timeout);
                case "Fido2":
                    Log.Info("FIDO2 OTP received.");
                    return new FIDO2Otp(otpInitializationResponseContract.Challenge, otpInitializationResponseContract.IsRegistrationFlow);
                default:
                    // Any other Type, including null or different casing, is treated as a user
                    // whose seed already exists, and NoSeed is returned instead of an error.
                    Log.Info("OTP seed is already initialized for this user.");
                    return new NoSeed();
            }
        }
    }
}
