// Stand-in hosts (not the product's servers): the stand-in controller, the REST API that the
// client's ControllerFetcher calls, served over HTTPS on 127.0.0.1.
using System;
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Controller.Contracts.Error;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Tokens.Contracts;
using Shared.Debug;
using Shared.Utility.Json;
using StandIn.Hosts.Contracts;

namespace StandIn.Hosts
{
    /// <summary>
    /// One password provider ("local") for one user, one site ("site") with one gateway. Tokens are
    /// made from the request and live as long as the options say; a claims token is accepted only
    /// if this authority signed it and it has not expired. A remedy one-time password gets a new
    /// Secret seed per request, kept per user, and is taken when it is that seed's time-based code;
    /// the GET form of the seed call (after a 405) is not served. The next CA and on-boarding are
    /// there when the options ask. There is no device script and no API version other than the
    /// client's.
    /// </summary>
    internal class StandInController : IDisposable
    {
        public const string ProviderName = "local";
        public const string SiteName = "site";
        public const string SiteRoute = "10.200.0.0/16";

        private readonly StandInAuthority _authority;
        private readonly string _username;
        private readonly string _password;
        private readonly Func<int> _gatewayPort;
        private readonly RestServer _server;
        private readonly string _siteId = Guid.NewGuid().ToString();
        private readonly StandInOptions _options;
        private readonly StandInOnBoarding _onBoarding;
        private readonly ConcurrentDictionary<string, string> _otpSecrets = new ConcurrentDictionary<string, string>();
        private string _nextCa;
        private int _allocated;

        public StandInController(StandInAuthority authority, string username, string password, int port, Func<int> gatewayPort, StandInOptions options)
        {
            _options = options;
            _onBoarding = new StandInOnBoarding(authority, options);
            _authority = authority;
            _username = username;
            _password = password;
            _gatewayPort = gatewayPort;
            _server = new RestServer("Controller", port, authority.ServerCertificate, Handle);
            SignInProviders = new StandInSignInProviders(authority, username, password, () => Port, (distinguishedName, username) => NewClaimsToken(distinguishedName, username));
        }

        /// <summary>
        /// The certificate and SAML providers, offered beside "local".
        /// </summary>
        public StandInSignInProviders SignInProviders { get; }

        public Guid ProviderId { get; } = Guid.NewGuid();

        public int Port => _server.Port;

        public void Start()
        {
            _nextCa = _options.NextCa == null ? null : StandInAuthority.CreateCaPem(_options.NextCa);
            _server.Start();
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        private (int Status, object Body) Handle(RestRequest request)
        {
            switch (request.Method + " " + request.Path)
            {
                case "GET /certificate-authority/ca/":
                    return (200, new CertificateContract { Certificate = _authority.CaCertificatePem });
                case "GET /certificate-authority/ca/next":
                    return _nextCa == null ? Error(404, "There is no next CA.") : (200, new CertificateContract { Certificate = _nextCa });
                case "GET /identity-providers/":
                    return (200, new ProviderListContract { Data = new List<ProviderNameObject> { Provider() }.Concat(SignInProviders.Providers).ToList() });
                case "GET /identity-providers/" + ProviderName:
                    return (200, Provider());
                case "POST /authentication/":
                    return Authenticate(request);
                case "GET /authentication/refresh-token":
                    return Refresh(request);
                case "POST /authentication/enter-password":
                    return EnterPassword(request);
                case "POST /authentication/otp/initialize/":
                    return InitializeOtp(request);
                case "POST /authentication/on-boarding/otp/initialize/":
                    return Credentials(request) is LoginContract login ? (200, _onBoarding.NewSeed(login)) : Error(401, "Invalid username or password.");
                case "POST /authentication/on-boarding/otp/":
                    return OnBoard(request);
                case "POST /authentication/otp/":
                    return ValidateOtp(request);
                case "GET /authorization/":
                    return Authorize(request);
                case "POST /certificate-authority/csr/client/":
                    return SignCertificate(request);
            }

            if (request.Method == "GET" && request.Path.StartsWith("/identity-providers/by-id/", StringComparison.Ordinal) &&
                Guid.TryParse(request.Path.Substring("/identity-providers/by-id/".Length), out var id) && id == ProviderId)
            {
                return (200, Provider());
            }

            return SignInProviders.Handle(request) ?? Error(404, $"There is no {request.Method} {request.Path}.");
        }

        private ProviderNameObject Provider()
        {
            return new ProviderNameObject { Name = ProviderName, DisplayName = "Local", Default = true, Type = CredentialProvider.ProviderType };
        }

        /// <summary>
        /// The login of the request when it names this provider, user and password; null otherwise.
        /// </summary>
        private LoginContract Credentials(RestRequest request)
        {
            var login = Read<LoginContract>(request);
            return login == null || login.ProviderName != ProviderName || login.Username != _username || login.Password != _password ? null : login;
        }

        private (int Status, object Body) Authenticate(RestRequest request)
        {
            var signIn = Read<LoginContract>(request);
            if (signIn != null && SignInProviders.Serves(signIn.ProviderName))
            {
                return SignInProviders.Authenticate(signIn);
            }

            var login = Credentials(request);
            if (login == null)
            {
                return Error(401, "Invalid username or password.");
            }

            return _onBoarding.IsRequired(login)
                ? (412, new OnBoardingRestErrorContract { Message = "On-boarding required.", OtpRequired = true, OtpMessage = $"Confirm this device ({_options.OnBoarding})." })
                : NewClaimsToken(DistinguishedName(login.Username), login.Username);
        }

        private (int Status, object Body) OnBoard(RestRequest request)
        {
            var login = Credentials(request);
            var cookie = login == null ? null : _onBoarding.Complete(login);
            return cookie == null ? Error(401, "On-boarding not confirmed.") : NewClaimsToken(DistinguishedName(login.Username), login.Username, cookie);
        }

        private static string DistinguishedName(string username)
        {
            var name = new X500DistinguishedNameBuilder();
            name.AddCommonName(username);
            return name.Build().Name;
        }

        private (int Status, object Body) InitializeOtp(RestRequest request)
        {
            var claims = ClaimsOf(request);
            if (claims == null)
            {
                return Error(401, "No valid claims token.");
            }

            var secret = _otpSecrets[claims.DistinguishedName] = StandInTotp.NewSecret();
            Log.Info($"[Controller] OTP seed of {claims.DistinguishedName}: {secret}");
            return (200, new OtpInitializationResponseContract { Type = "Secret", Secret = secret });
        }

        private (int Status, object Body) Refresh(RestRequest request)
        {
            var claims = ClaimsOf(request);
            return claims == null ? Error(401, "No valid claims token.") : NewClaimsToken(claims.DistinguishedName, Username(claims));
        }

        private (int Status, object Body) EnterPassword(RestRequest request)
        {
            var claims = ClaimsOf(request);
            if (claims == null)
            {
                return Error(401, "No valid claims token.");
            }

            return Read<EnterPasswordContract>(request)?.Password == _password
                ? NewClaimsToken(claims.DistinguishedName, Username(claims))
                : Error(401, "Invalid password.");
        }

        private (int Status, object Body) ValidateOtp(RestRequest request)
        {
            var claims = ClaimsOf(request);
            if (claims == null)
            {
                return Error(401, "No valid claims token.");
            }

            return _otpSecrets.TryGetValue(claims.DistinguishedName, out var secret) && StandInTotp.Matches(secret, Read<OtpContract>(request)?.Otp)
                ? NewClaimsToken(claims.DistinguishedName, Username(claims))
                : Error(401, "Invalid one-time password.");
        }

        private (int Status, object Body) Authorize(RestRequest request)
        {
            var claims = ClaimsOf(request);
            if (claims == null)
            {
                return Error(401, "No valid claims token.");
            }

            Log.Info($"[Controller] device claims: {UntrustedClaims(request)}");
            var now = DateTime.UtcNow;
            var host = 2 + Interlocked.Increment(ref _allocated) % 65000;
            var entitlement = new EntitlementTokenContract
            {
                TokenId = Guid.NewGuid().ToString(),
                Issued = StandInAuthority.FormatTime(now),
                Expires = StandInAuthority.FormatTime(now + _options.TokenLifetime),
                ClaimsTokenId = claims.TokenId,
                AllocatedIp = new AllocatedIpContract { V4 = $"10.100.{host / 256}.{host % 256}" },
                GatewayIds = new List<string> { StandInGateway.Name },
                Entitlements = new List<EntitlementContract>()
            };
            var gatewayUrl = $"https://localhost:{_gatewayPort()}";
            var site = new SiteInfoContract
            {
                TokenVersion = 1,
                ApiVersion = 1,
                SiteId = _siteId,
                SiteName = SiteName,
                VpnProtocol = "tls",
                Gateways = new List<GatewayContract>
                {
                    new GatewayContract { Name = StandInGateway.Name, VpndUrl = gatewayUrl, ControlChannelUrl = gatewayUrl, Weight = 1 }
                },
                Routing = new RoutingContract { Routes = new List<string> { SiteRoute }, ExcludedRoutes = new List<string>() },
                EntitlementToken = _authority.CreateToken(entitlement)
            };
            return (200, WithMembers(new AuthorizationResponseContract { Sites = new List<SiteInfoContract> { site } }, _options.AuthorizationReply));
        }

        private (int Status, object Body) SignCertificate(RestRequest request)
        {
            var claims = ClaimsOf(request);
            if (claims == null)
            {
                return Error(401, "No valid claims token.");
            }

            try
            {
                var certificate = _authority.SignClientCertificate(Read<PublicKeyContract>(request)?.PublicKey, claims.DistinguishedName);
                return (200, new CertificateContract { Certificate = certificate });
            }
            catch (Exception e) when (e is ArgumentException || e is CryptographicException)
            {
                return Error(400, $"No certificate: {e.Message}");
            }
        }

        private (int Status, object Body) NewClaimsToken(string distinguishedName, string username, string onBoardingCookie = null)
        {
            var claims = new ClaimsTokenContract
            {
                TokenId = Guid.NewGuid().ToString(),
                DistinguishedName = distinguishedName,
                Expires = StandInAuthority.FormatTime(DateTime.UtcNow + _options.TokenLifetime),
                // Only the username is known, so it stands for the first name too.
                PlainClaims = new Dictionary<string, object> { { "username", username }, { "firstName", username }, { "lastName", string.Empty } }
            };
            var reply = new AuthenticationReplyContract { ClaimsToken = _authority.CreateToken(claims), OnBoardingCookie = onBoardingCookie };
            return (200, WithMembers(reply, _options.AuthenticationReply));
        }

        /// <summary>
        /// The reply with the members added as they are (lists replaced).
        /// </summary>
        private static object WithMembers(object reply, JObject members)
        {
            if (members == null)
            {
                return reply;
            }

            var json = JObject.FromObject(reply);
            json.Merge(members, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
            return json;
        }

        /// <summary>
        /// The payload of the untrusted claims token in the bearer tokens of a request that
        /// ClaimsOf took.
        /// </summary>
        private static string UntrustedClaims(RestRequest request)
        {
            var bearer = Encoding.UTF8.GetString(Convert.FromBase64String(request.Headers["Authorization"].Substring("Bearer ".Length)));
            var parts = Serializer.ToObject<AuthTokenContract>(bearer)?.UntrustedClaimsToken?.Split('.');
            return parts?.Length == 3 ? Encoding.UTF8.GetString(Base64Url.DecodeFromChars(parts[1])) : "none";
        }

        /// <summary>
        /// The claims token of "Authorization: Bearer base64(JSON tokens)" when this authority
        /// signed it and it has not expired; null otherwise.
        /// </summary>
        private ClaimsTokenContract ClaimsOf(RestRequest request)
        {
            if (!request.Headers.TryGetValue("Authorization", out var value) || !value.StartsWith("Bearer ", StringComparison.Ordinal))
            {
                return null;
            }

            try
            {
                var tokens = Serializer.ToObject<AuthTokenContract>(Encoding.UTF8.GetString(Convert.FromBase64String(value.Substring("Bearer ".Length))));
                var claims = _authority.ReadToken<ClaimsTokenContract>(tokens?.ClaimsToken);
                return claims == null || StandInAuthority.HasPassed(claims.Expires) ? null : claims;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static string Username(ClaimsTokenContract claims)
        {
            return claims.PlainClaims != null && claims.PlainClaims.TryGetValue("username", out var username) ? username?.ToString() : null;
        }

        private static T Read<T>(RestRequest request) where T : class
        {
            try
            {
                return Serializer.ToObject<T>(request.Body);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static (int Status, object Body) Error(int status, string message)
        {
            return (status, new RestErrorContract { Message = message });
        }
    }
}
