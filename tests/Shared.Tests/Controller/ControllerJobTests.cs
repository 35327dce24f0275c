using System;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Shared.Base.Types;
using Shared.Client.App;
using Shared.Client.App.Connection.LiveApps.Empower;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.App.Connection.LiveApps.Empower.View.Data;
using Shared.Client.App.Configuration;
using Shared.Client.DeviceClaims.Implementations;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Controller.Exceptions;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.Login.Handler.Factory;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Logic.Provider;
using Shared.Client.Resources;
using Shared.Client.Tokens;
using Shared.FIDO2;
using Shared.Service;
using Shared.Tests.Http;
using StandIn.Hosts;
using Xunit;

namespace Shared.Tests.Controller
{
    /// <summary>
    /// The controller jobs: the first sign-in through the wizard steps as the service answers
    /// them, token renewal, on-boarding with a second factor, and what the controller's replies
    /// carry besides the tokens.
    /// </summary>
    public class ControllerJobTests
    {
        [Fact]
        public void TheSignedInLogicRefreshesAndRenewsTokens()
        {
            using var hosts = new StandInHosts("user", "secret");
            hosts.Start();
            using var client = new ControllerClient();
            var loginData = ControllerClient.LoginData("user", "secret");
            Bounded.Run(() =>
            {
                client.LoginApi.SetNewController(new ControllerUrl(hosts.ControllerUrl), out var newCa);
                // Compared trimmed, since the served PEM and the stored one may differ in
                // surrounding whitespace.
                Assert.Equal(hosts.CaCertificate.Trim(), newCa.Trim());
                client.LoginApi.Login(loginData, new AuthenticationDisplayMessages("denied"));
                return true;
            });
            var dnsChanges = 0;
            client.Api.OnDnsSettingsChanged += () => dnsChanges++;
            var logic = new ControllerLogic(true, new ControllerUrl(hosts.ControllerUrl), loginData.IdentityProvider, client.Api,
                loginData.DeviceInfo, new ActionCenter(ClientType.Service), new ProviderHandlerFactory(), client.Tokens, client.Certificates);

            void Pass() => Bounded.Run(() =>
            {
                logic.Process(Time.GetTimeInSecondsSinceStart());
                return true;
            });

            var first = client.Tokens.ClaimsToken.Info.TokenId;
            // Marking the token for refresh makes the next pass fetch a new one; a different
            // TokenId proves it was replaced.
            client.Tokens.ClaimsTokenValidity = TokenValidity.NeedsRefresh;
            Pass();
            var refreshed = client.Tokens.ClaimsToken.Info.TokenId;
            Assert.NotEqual(first, refreshed);
            Assert.Equal(LogicStatus.Idle, logic.Status);

            // An expired claims token is fetched again with the password, and new entitlements
            // follow in the same pass; the unchanged DNS answer is no change.
            var authorization = client.Tokens.AuthorizationData;
            client.Tokens.ClaimsTokenValidity = TokenValidity.Expired;
            Pass();
            Assert.NotEqual(refreshed, client.Tokens.ClaimsToken.Info.TokenId);
            // A new AuthorizationData object shows the entitlements were fetched again, not kept.
            Assert.NotSame(authorization, client.Tokens.AuthorizationData);
            Assert.Equal(TokenValidity.Valid, client.Tokens.ClaimsTokenValidity);
            // The handler was attached after the first sign-in, so only changes from these passes
            // count.
            Assert.Equal(0, dnsChanges);
        }

        /// <summary>
        /// The controller takes the password no more, or wants the SAML page at each renewal; a
        /// refused answer, which for SAML opens the page, shows the prompt again.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void EmpowerAnswersTheRenewalPromptByItsId(bool saml)
        {
            using var hosts = new StandInHosts("user", "secret");
            hosts.Start();
            // Records the URLs the client opens, so the SAML page can be checked without a
            // browser.
            RecordingUrlOpener.Install();
            using var http = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true });
            using var client = new ControllerClient();
            var loginData = ControllerClient.LoginData("user", "secret");
            var page = $"{hosts.ControllerUrl}saml/{loginData.DeviceInfo.DeviceId}";
            if (saml)
            {
                loginData.IdentityProvider = IdentityProvider.CreateDefaultProviderFromType("saml", "SAML", false, "saml", null);
                // The SAML page of this device is fetched by the test itself before the first
                // sign-in.
                http.GetAsync(page).Result.EnsureSuccessStatusCode();
            }

            Bounded.Run(() =>
            {
                client.LoginApi.SetNewController(new ControllerUrl(hosts.ControllerUrl), out _);
                client.LoginApi.Login(loginData, new AuthenticationDisplayMessages("denied"));
                return true;
            });
            var center = new ActionCenter(ClientType.Headless) { ConnectionStatus = ConnectionStatus.Connected };
            var empower = new EmpowerIncomingContractLogic(new EmpowerActionCenter(center));
            var rpc = new EmpowerRpcService(empower);
            var logic = new ControllerLogic(false, new ControllerUrl(hosts.ControllerUrl), loginData.IdentityProvider, client.Api, loginData.DeviceInfo,
                center, new ProviderHandlerFactory(), client.Tokens, client.Certificates);
            void Pass() => Bounded.Run(() =>
            {
                logic.Process(Time.GetTimeInSecondsSinceStart());
                return true;
            });
            PromptContract Prompt() => (PromptContract)Assert.Single(((ConnectedViewContract)empower.GetView()).Prompts);
            void Answer(string id, string password) => _ = saml ? rpc.respondRenewSaml(id) : rpc.respondRenewCredentials(id, password);

            if (!saml)
            {
                ((CredentialProvider)loginData.IdentityProvider).Credentials = new Credentials("user", "changed");
            }

            var token = client.Tokens.ClaimsToken;
            client.Tokens.ClaimsTokenValidity = TokenValidity.Expired;
            Pass();
            Pass();
            var prompt = Prompt();
            Assert.Equal(saml ? "renewSaml" : "renewCredentials", prompt.Type);
            // An unknown id throws and leaves the prompt in place.
            Assert.Equal("Could not find task:nope", Assert.Throws<InvalidOperationException>(() => Answer("nope", "secret")).Message);

            // For SAML the password is not used; the first answer is refused either way.
            Answer(prompt.Id, "wrong");
            Pass();
            // A refused answer keeps the same prompt id and marks it with an error instead of
            // raising a new prompt.
            Assert.Equal((prompt.Id, true), (Prompt().Id, Prompt().HasError));
            if (saml)
            {
                // The refused SAML answer opens the page exactly once; the wait is at most 5 s.
                Assert.True(SpinWait.SpinUntil(() => RecordingUrlOpener.Opened(page).Length == 1, 5000));
                http.GetAsync(page).Result.EnsureSuccessStatusCode();
            }
            else
            {
                Assert.Equal(DisplayMessages.InvalidPassword, Prompt().ErrorMessage);
            }

            Answer(prompt.Id, "secret");
            Pass();
            // A successful answer leaves no pending user action and a new claims token.
            Assert.Empty(center.GetPendingConsumerActions());
            Assert.NotSame(token, client.Tokens.ClaimsToken);
        }

        [Fact]
        public void TheServiceAnswersEachWizardStepUntilSignedIn()
        {
            using var hosts = new StandInHosts("user", "secret");
            hosts.Start();
            using var client = new ControllerClient();
            var (logic, service, settings, _) = ServiceSignIn(hosts, client, "local");

            SignIn(logic);
            // Disposed before the asserts; only what the sign-in stored is checked.
            service.Dispose();

            Assert.Equal("HeadlessUser", settings.DisplayName);
            Assert.Equal(hosts.ControllerUrl, settings.ControllerUrl);
            Assert.Equal("CN=user", client.Tokens.ClaimsToken.Info.DistinguishedName);
            Assert.Equal("site", Assert.Single(client.Tokens.AuthorizationData.Tokens).SiteInfo.Name);
            Assert.NotNull(client.Claims.UntrustedClaimsToken);
            using var ca = X509Certificate2.CreateFromPem(hosts.CaCertificate);
            // The VPN certificate is kept as base64 PKCS#12 with no password, and must hold its
            // private key.
            using var certificate = X509CertificateLoader.LoadPkcs12(Convert.FromBase64String(client.Certificates.VpnCertificate), null);
            Assert.Equal(ca.Subject, certificate.Issuer);
            Assert.True(certificate.HasPrivateKey);

            // It is stored, so a restart finds it without asking the controller: there is no
            // fetcher to sign a new one.
            var storageName = ControllerCertificate.CreateCertificateStorageName(new ControllerUrl(hosts.ControllerUrl), "CN=user");
            var restarted = new CertificateProvider(client.Storage, client.Tokens);
            // A null fetcher means success can only come from storage, keyed by controller URL and
            // DN.
            Assert.True(restarted.RetrieveVpnCertificate(null, client.Tokens.ClaimsToken, client.Storage, storageName));
            Assert.Equal(client.Certificates.VpnCertificate, restarted.VpnCertificate);
        }

        [Fact]
        public void AnUnofferedProviderIsReportedUntilTheConfigurationNamesAnother()
        {
            using var hosts = new StandInHosts("user", "secret");
            hosts.Start();
            using var client = new ControllerClient();
            var (logic, service, _, configuration) = ServiceSignIn(hosts, client, "missing");
            var stop = false;
            var signedIn = false;
            var passes = Task.Run(() =>
            {
                // Assigning inside the condition records sign-in; the loop also ends when stop is
                // set.
                while (!stop && !(signedIn = logic.Process(null)))
                {
                    Thread.Sleep(10);
                }
            });
            try
            {
                // The wizard cannot go on with a provider the controller does not offer, so it
                // reports the error and waits.
                Assert.True(SpinWait.SpinUntil(() => service.GetLastErrors() != null, 10000));
                Assert.Equal(new[] { DisplayMessages.InvalidIdentityProvider }, service.GetLastErrors());

                // Naming an offered provider and signalling renewal lets a later pass sign in
                // without a restart.
                configuration.ServiceProvider = "local";
                service.SetConfigRenewed();
                Assert.True(SpinWait.SpinUntil(() => signedIn, 20000));
            }
            finally
            {
                // Stopping the loop in finally ends the background task even when an assertion
                // failed; the wait makes sure it has exited.
                stop = true;
                service.Dispose();
                Assert.True(passes.Wait(10000));
            }
        }

        [Fact]
        public void ASecondFactorAskedForAtOnBoardingIsAnsweredByTheFido2Authenticator()
        {
            var ca = new StandInAuthority();
            string otpBody = null;
            var claims = ControllerClient.Jwt("{\"tokenId\":\"t1\",\"distinguishedName\":\"CN=user\"}");
            var site = $"{{\"id\":\"s1\",\"name\":\"site\",\"vpnProtocol\":\"tls\",\"entitlementToken\":\"{ControllerClient.Jwt("{}")}\"}}";
            using var server = new LoopbackServer(null, (request, contract) =>
            {
                switch (request.Uri.ToString())
                {
                    case "/certificate-authority/ca/":
                        return ControllerErrorTests.Ca(ca);
                    case "/identity-providers/":
                        return ControllerErrorTests.Reply(200, "{\"data\":[{\"name\":\"local\",\"displayName\":\"Local\",\"type\":\"credentials\"}]}");
                    case "/authentication/":
                        // A 412 with otpRequired sends the sign-in into on-boarding instead of
                        // failing.
                        return ControllerErrorTests.Reply(412, "{\"otpRequired\":true,\"otpMessage\":\"Register your key\"}");
                    case "/authentication/on-boarding/otp/initialize/":
                        // registrationFlow asks the authenticator to register a new key, not to
                        // sign with an existing one.
                        return ControllerErrorTests.Reply(200, "{\"type\":\"Fido2\",\"challenge\":\"abc\",\"registrationFlow\":true}");
                    case "/authentication/on-boarding/otp/":
                        // Kept to check that the authenticator's answer reached the controller.
                        otpBody = request.Body;
                        return ControllerErrorTests.Reply(200, $"{{\"claimsToken\":\"{claims}\",\"onDemandClaims\":[],\"customScriptChecksums\":[],\"onBoardingCookie\":\"cookie\"}}");
                    default:
                        return ControllerErrorTests.Reply(200, $"{{\"sites\":[{site}]}}");
                }
            });
            using var client = new ControllerClient();
            var settings = new SettingsManager(client.Folder, client.Storage, false) { DisplayName = "me", ControllerUrl = new Uri($"http://127.0.0.1:{server.Port}/") };
            var remembered = ControllerClient.LoginData("user", "secret").IdentityProvider;
            ((CredentialProvider)remembered).SetRememberMe(true);
            settings.SetSelectedProvider(remembered);
            // The CA is stored beforehand under the host name, so the wizard finds it.
            client.Storage.StoreCaCertificate("127.0.0.1", ca.CaCertificatePem);
            var center = new ActionCenter(ClientType.Headless) { AppSettings = new AppSettings { Profile = new ClientProfile() } };
            var factory = new LoginHandlerFactory(new ProviderHandlerFactory(), settings, client.Storage, center, client.LoginApi, new SoftwareFido2Authenticator());
            var loginData = new LoginData(new NullSystemInformationProvider().DeviceInfo);

            // Each step goes on with what was remembered, and the authenticator answers the
            // controller's challenge: nothing is asked of the user.
            SignIn(new LoginLogic(factory, center, loginData, true, null));

            Assert.Empty(center.GetPendingConsumerActions());
            Assert.Contains("credentialId", otpBody);
            // The cookie's key is derived from the CA PEM, the provider and the device; a change
            // in any of them finds no cookie.
            Assert.Equal("cookie", client.Storage.FetchOnBoardingCookie(
                ControllerOnBoarding.DistinguishedOnBoardingCookieKey(ca.CaCertificatePem, loginData.IdentityProvider, loginData.DeviceInfo)));
            Assert.Single(client.Tokens.AuthorizationData.Tokens);
        }

        [Fact]
        public void TheControllersReplyMembersAndNextCaReachTheSignedInClient()
        {
            using var hosts = new StandInHosts("user", "secret", options: new StandInOptions
            {
                NextCa = "CN=Next CA",
                AuthenticationReply = JObject.FromObject(new
                {
                    passwordWarning = new { message = "Change it" },
                    dnsServers = new[] { "10.200.0.53" },
                    inactivityTimeoutMinutes = 5,
                    onDemandClaims = new[] { new { command = "FileExists", claimName = "tests", parameters = new { path = typeof(ControllerJobTests).Assembly.Location } } }
                }),
                AuthorizationReply = JObject.FromObject(new { messageOfTheDay = "Hello", clientUpdateUrl = "https://localhost/update" })
            });
            hosts.Start();
            using var client = new ControllerClient();
            var loginData = ControllerClient.LoginData("user", "secret");
            loginData.ControllerUrl = new ControllerUrl(hosts.ControllerUrl);
            Bounded.Run(() =>
            {
                client.LoginApi.SetNewController(loginData.ControllerUrl, out _);
                client.LoginApi.Login(loginData, new AuthenticationDisplayMessages("denied"));
                // A single pass of the signed-in logic is enough to pick up the DNS settings and
                // timeout from the replies.
                new ControllerLogic(true, loginData.ControllerUrl, loginData.IdentityProvider, client.Api, loginData.DeviceInfo, new ActionCenter(ClientType.Service),
                    new ProviderHandlerFactory(), client.Tokens, client.Certificates).Process(Time.GetTimeInSecondsSinceStart());
                return true;
            });

            Assert.Equal("Change it", Assert.Single(loginData.Consumables.OfType<PasswordWarningConsumable>()).Message);
            Assert.Equal("Hello", Assert.Single(loginData.Consumables.OfType<MotdConsumable>()).Message);
            Assert.Equal("https://localhost/update", client.Tokens.AuthorizationData.ClientUpdateUrl);
            Assert.Equal("10.200.0.53", Assert.Single(client.Api.DnsSettings.DnsServers));
            Assert.Equal(5, client.Api.InactivityTimeoutMinutes);
            Assert.Equal(true, client.Claims.UntrustedClaimsToken.Claims["tests"]);
            Assert.Contains("BEGIN CERTIFICATE", client.Storage.FetchNextCaCertificate("localhost"));
            // The next CA is stored under the host name and differs from the current one.
            Assert.NotEqual(hosts.CaCertificate.Trim(), client.Storage.FetchNextCaCertificate("localhost").Trim());
        }

        [Fact]
        public void OnBoardingWithACodeStoresTheCookieThatTheNextSignInBrings()
        {
            using var hosts = new StandInHosts("user", "secret", options: new StandInOptions { OnBoarding = "otp" });
            hosts.Start();
            using var client = new ControllerClient();
            var controllerUrl = new ControllerUrl(hosts.ControllerUrl);
            Bounded.Run(() =>
            {
                client.LoginApi.SetNewController(controllerUrl, out _);
                // The first sign-in is refused with a request to enrol a code.
                Assert.Throws<OnBoardingOtpException>(() => client.LoginApi.Login(ControllerClient.LoginData("user", "secret"), new AuthenticationDisplayMessages("denied")));
                var seed = Assert.IsType<SecretOtp>(client.LoginApi.InitializeOnBoardingOtpSeed());
                var canceled = false;
                // The code is computed from the current time, so it must be checked within the
                // same 30-second step the controller uses.
                client.LoginApi.ValidateOnBoardingOtp(seed, ControllerClient.Totp(seed.Secret), ref canceled);

                // A later sign-in of the same device brings the cookie and is not asked again.
                client.LoginApi.Login(ControllerClient.LoginData("user", "secret"), new AuthenticationDisplayMessages("denied"));
                return true;
            });
            Assert.Equal("CN=user", client.Tokens.ClaimsToken.Info.DistinguishedName);
        }

        /// <summary>
        /// The sign-in wizard as the service answers it from its configuration: the stand-in
        /// controller, its CA, the user's credentials and the provider named.
        /// </summary>
        private static (LoginLogic, ServiceUiHandler, SettingsManager, ConfiguratorManager) ServiceSignIn(StandInHosts hosts, ControllerClient client, string provider)
        {
            var settings = new SettingsManager(client.Folder, client.Storage, true);
            var configuration = new ConfiguratorManager(client.Folder, client.Storage, null)
            {
                ServiceControllerUrl = hosts.ControllerUrl.ToString(),
                ServiceProvider = provider
            };
            // Disposed when the method returns; only its DER bytes are kept, as base64.
            using var ca = X509Certificate2.CreateFromPem(hosts.CaCertificate);
            configuration.StoreCredentials(new Credentials("user", "secret"));
            configuration.StoreCaCert("localhost", Convert.ToBase64String(ca.RawData));
            // The stored values take effect only after the reload.
            configuration.ReloadConfiguration();
            var center = new ActionCenter(ClientType.Service) { AppSettings = new AppSettings { Profile = ClientProfile.CreateFromDefault(settings) } };
            var service = new ServiceUiHandler(center, configuration);
            var factory = new LoginHandlerFactory(new ProviderHandlerFactory(), settings, client.Storage, center, client.LoginApi,
                new SoftwareFido2Authenticator());
            // Only the device info is taken; provider and credentials come from the configuration.
            var loginData = new LoginData(ControllerClient.LoginData(null, null).DeviceInfo);
            return (new LoginLogic(factory, center, loginData, false, null), service, settings, configuration);
        }

        /// <summary>
        /// Runs the sign-in logic's passes until it has signed in.
        /// </summary>
        private static void SignIn(LoginLogic logic)
        {
            Bounded.Run(() =>
            {
                while (!logic.Process(null))
                {
                    // A 10 ms pause between passes.
                    Thread.Sleep(10);
                }

                return true;
            });
        }
    }
}
