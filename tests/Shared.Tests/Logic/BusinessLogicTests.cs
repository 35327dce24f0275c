using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Client.App;
using Shared.Client.App.Connection.LiveApps.Empower;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.App.Connection.LiveApps.Empower.View.Data;
using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims.Implementations;
using Shared.Client.Factories;
using Shared.Client.Logic;
using Shared.Client.Logic.Components.AutoUpdate;
using Shared.Client.Logic.Components.ClientApps;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Cryptography;
using Shared.FIDO2;
using Shared.Proxy;
using Shared.Service;
using Shared.Tests.Communication;
using Shared.Tests.Controller;
using StandIn.Hosts;
using Xunit;

namespace Shared.Tests.Logic
{
    /// <summary>
    /// The business logic joined as the start program joins it.
    /// </summary>
    public class BusinessLogicTests
    {
        /// <summary>
        /// Stop shuts the logic down and waits for its thread, so a test ends with no logic thread
        /// left running.
        /// </summary>
        private class Headless : HeadlessApp
        {
            public Headless(LogicFactory logicFactory) : base(logicFactory)
            {
            }

            public void Stop()
            {
                ShutdownBusinessLogic();
                WaitForBusinessLogicThread();
            }
        }

        private static LogicFactory Factory(SettingsFolderFactory settings, ActionCenter center, bool isService) =>
            new LogicFactory(settings.CreateAppConfiguration(isService, new NullPlatformTools()), center, new NullSystemInformationProvider(),
                new LinkOnlyVersionUpdateLogic(center), new ShellAppLauncher(), new SoftwareFido2Authenticator(), new ProxyTunDevice(), false);

        /// <summary>
        /// A new folder per call, so no settings carry over between tests or runs.
        /// </summary>
        private static string TempFolder() => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        private static void WaitFor(Func<bool> condition, int seconds = 30) =>
            Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(seconds)), "The client did not get there.");

        /// <summary>
        /// One JSON-RPC request per line, always with id 1. The next line read is taken as the
        /// answer, so calls must not overlap.
        /// </summary>
        private static JToken Call(StreamReader reader, StreamWriter writer, string method, object parameters = null)
        {
            writer.WriteLine(JsonConvert.SerializeObject(new { jsonrpc = "2.0", method, @params = parameters, id = 1 }));
            return JObject.Parse(reader.ReadLine())["result"];
        }

        /// <summary>
        /// Runs the service on a new settings folder that holds the hosts' CA as ca.pem, and gives
        /// the test that folder, the action center and a call on the configuration API.
        /// </summary>
        private static void WithService(StandInHosts hosts, Action<string, ActionCenter, Func<string, object, JToken>> test)
        {
            var folder = Directory.CreateDirectory(TempFolder()).FullName;
            // The settings folder holds the CA the configurations below point at through
            // trustedCertificatePath.
            File.WriteAllText(Path.Combine(folder, "ca.pem"), hosts.CaCertificate);
            var settings = new SettingsFolderFactory(folder);
            var center = new ActionCenter(ClientType.Service);
            var port = JsonRpcWorkerTests.FreePort();
            var app = new ServiceApp(center, new TcpServiceServerCommunicationFactory(port),
                settings.CreateConfiguratorManager(new CertificateManager("logic-tests")), Factory(settings, center, true));
            try
            {
                app.StartService();
                using var client = new TcpClient("127.0.0.1", port);
                using var reader = new StreamReader(client.GetStream());
                using var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                test(folder, center, (method, parameters) => Call(reader, writer, method, parameters));
            }
            finally
            {
                // Runs even when the test fails, so the service never outlives its test.
                app.Stopping();
                app.Dispose();
            }
        }

        [Fact]
        public void ServiceSignsInFromItsConfigurationAndAgainAfterALogout()
        {
            using var hosts = new StandInHosts("user", "password");
            hosts.Start();
            WithService(hosts, (folder, center, call) =>
            {
                var statuses = new List<ConnectionStatus>();
                center.OnConnectionStatus += status =>
                {
                    // Status events arrive on another thread while the test reads the list.
                    lock (statuses) statuses.Add(status);
                };
                var config = new { controllerurl = hosts.ControllerUrl.ToString(), trustedCertificatePath = Path.Combine(folder, "ca.pem"), identityProvider = "local", username = "user", password = "password" };
                Assert.True((bool)call("send_config", new { configurationObject = config })["success"]);

                WaitFor(() => (string)call("get_status", null)["status"] == "Connected");
                WaitFor(() => hosts.Gateway.Calls.Contains("login"));
                // The stand-in's claims carry only a first name.
                Assert.Equal("user ", center.DisplayName);
                Assert.Equal("localhost", (string)call("get_config", null)["configs"][0]["value"]);

                // Cleared so that only statuses caused by the reload are counted.
                lock (statuses) statuses.Clear();
                call("request_reload", null);
                WaitFor(() =>
                {
                    // A Connected counts only after a Disconnecting, which proves the reload
                    // reconnected rather than stayed connected.
                    lock (statuses) return statuses.SkipWhile(s => s != ConnectionStatus.Disconnecting).Contains(ConnectionStatus.Connected);
                });
                // The reload signs in a second time.
                WaitFor(() => hosts.Gateway.Calls.Count(c => c == "login") == 2);
            });
        }

        [Fact]
        public void ServiceSignsInWhereANewConfigurationPointsAndNowhereAfterItsRemoval()
        {
            using var first = new StandInHosts("user", "password");
            using var second = new StandInHosts("user", "password");
            first.Start();
            second.Start();
            WithService(first, (folder, center, call) =>
            {
                // The second controller under another host name: the VPN certificate is kept per host.
                foreach (var (hosts, url) in new[] { (first, first.ControllerUrl.ToString()), (second, $"https://127.0.0.1:{second.ControllerPort}/") })
                {
                    // Each CA file is named after its controller port, so both configurations keep
                    // their own CA.
                    var caFile = Path.Combine(folder, hosts.ControllerPort + ".pem");
                    File.WriteAllText(caFile, hosts.CaCertificate);
                    var config = new { controllerurl = url, trustedCertificatePath = caFile, identityProvider = "local", username = "user", password = "password" };
                    call("send_config", new { configurationObject = config });
                    // Each new configuration signs in at the hosts it points to.
                    WaitFor(() => hosts.Gateway.Calls.Contains("login"));
                }

                // Without a controller URL the sign-in stops at the URL step.
                call("remove_config", null);
                // After the removal, only the URL error shows. The wait is bounded at 10 s.
                WaitFor(() => call("get_status", null)["errors"].ToString().Contains("The controller URL is not valid."), 10);
            });
        }

        [Fact]
        public void AnInterfacesShutdownEndsTheServiceProcess()
        {
            // The program's non-public static entry point, run in-process with service arguments.
            var main = Assembly.Load("App").GetType("ClientStart.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            var (servicePort, uiPort) = (JsonRpcWorkerTests.FreePort(), JsonRpcWorkerTests.FreePort());
            var args = new[] { "service", "--service-port", servicePort.ToString(), "--ui-port", uiPort.ToString(), "--settings", TempFolder() };
            // Main blocks until the service ends; its return value is the exit code checked below.
            var run = Task.Run(() => main.Invoke(null, new object[] { args }));
            // The headless API listens after the interfaces' port.
            WaitFor(() =>
            {
                try
                {
                    new TcpClient("127.0.0.1", servicePort).Dispose();
                    return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            }, 10);
            using (var ui = new LiveApps.Ui(uiPort))
            {
                // The ready makes this connection main, so the shutdown that follows is accepted.
                ui.Worker.RequestWithObject<object>("ready", null);
                ui.Call<object>("shutdown");
            }

            Assert.True(run.Wait(20000), "The service did not end.");
            // A shutdown asked for by the interface ends the process with exit code 0.
            Assert.Equal(0, run.Result);
        }

        [Fact]
        public void ServiceSignsInWithItsConfiguredAuthenticationCertificate()
        {
            using var hosts = new StandInHosts("user", "password");
            hosts.Start();
            WithService(hosts, (folder, center, call) =>
            {
                var p12 = Path.Combine(folder, "user.p12");
                // The certificate file's path goes into authenticationCertificateName.
                File.WriteAllBytes(p12, hosts.CreateUserCertificate());
                var config = new
                {
                    controllerurl = hosts.ControllerUrl.ToString(), trustedCertificatePath = Path.Combine(folder, "ca.pem"), identityProvider = "certificate",
                    authenticationCertificateName = p12, authenticationCertificatePassword = "password"
                };
                Assert.True((bool)call("send_config", new { configurationObject = config })["success"]);

                WaitFor(() => (string)call("get_status", null)["status"] == "Connected");
                // The certificate sign-in yields the same display name as the password one.
                Assert.Equal("user ", center.DisplayName);
            });
        }

        /// <summary>
        /// Waits for a pending step of type T, fills it and submits it. Returns the step so callers
        /// can watch it further.
        /// </summary>
        private static T Answer<T>(ActionCenter center, Action<T> fill) where T : LoginAction
        {
            T step = null;
            // Steps that are still authenticating are skipped, so a step being processed is not
            // answered twice.
            WaitFor(() => (step = center.GetPendingConsumerActions().OfType<T>().FirstOrDefault(action => !action.Authenticating)) != null);
            fill(step);
            step.Submit();
            return step;
        }

        [Fact]
        public void SamlSignInOpensTheRedirectAndSignsInOnceThePageWasFetched()
        {
            using var hosts = new StandInHosts("user", "password");
            hosts.Start();
            var folder = Directory.CreateDirectory(TempFolder()).FullName;
            // The URL prefix under which the SAML redirects are looked up.
            var page = $"localhost:{hosts.ControllerPort}/saml/";
            // Lets the test read back the URLs the client opens.
            RecordingUrlOpener.Install();
            var center = new ActionCenter(ClientType.Headless);
            var app = new Headless(Factory(new SettingsFolderFactory(folder), center, false));
            try
            {
                app.Run();
                Answer<SetDisplayNameAction>(center, step => step.DisplayName = "Ann");
                Answer<ControllerUrlLoginAction>(center, step => step.ControllerUrlDisplayString = hosts.ControllerUrl.ToString());
                Answer<TrustCertificateAction>(center, step => step.Accepted = true);
                Answer<IdentityProviderLoginAction>(center, step => step.SelectListProvider = step.Providers.Single(provider => provider.Name == "saml"));
                // Choosing the saml provider opens exactly one redirect.
                WaitFor(() => RecordingUrlOpener.Opened(page).Length == 1);

                // Continue before the page was fetched: redirected again, the step waits.
                var saml = Answer<SamlLoginAction>(center, step => { });
                WaitFor(() => RecordingUrlOpener.Opened(page).Length == 2 && !saml.Authenticating);
                // Continuing before the page was fetched does not sign in.
                Assert.Equal(ConnectionStatus.NotConnected, center.ConnectionStatus);

                using var http = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true });
                // Index 1 is the redirect opened by the continue above; fetching it is what lets
                // the next continue sign in.
                http.GetAsync(RecordingUrlOpener.Opened(page)[1]).Result.EnsureSuccessStatusCode();
                Answer<SamlLoginAction>(center, step => { });
                WaitFor(() => center.ConnectionStatus == ConnectionStatus.Connected);
            }
            finally
            {
                // Stopping is bounded to 5 s so a hung logic thread fails the test instead of
                // blocking it.
                Assert.True(Task.Run(app.Stop).Wait(5000));
                app.Dispose();
            }
        }

        [Fact]
        public void RememberMeThroughOnBoardingSignsInAfterARestartAndALogoutsReasonWaitsWithTheCredentials()
        {
            using var hosts = new StandInHosts("user", "password", options: new StandInOptions { OnBoarding = "push" });
            hosts.Start();
            var settings = new SettingsFolderFactory(Directory.CreateDirectory(TempFolder()).FullName);
            var center = new ActionCenter(ClientType.Headless);
            var app = new Headless(Factory(settings, center, false));
            app.Run();
            Answer<SetDisplayNameAction>(center, step => step.DisplayName = "Ann");
            Answer<ControllerUrlLoginAction>(center, step => step.ControllerUrlDisplayString = hosts.ControllerUrl.ToString());
            Answer<TrustCertificateAction>(center, step => step.Accepted = true);
            Answer<IdentityProviderLoginAction>(center, step => step.SelectListProvider = step.Providers.Single(provider => provider.Name == "local"));
            // RememberMe stores the credentials, so the restart below signs in without asking.
            Answer<CredentialsLoginAction>(center, step => (step.Username, step.Password, step.RememberMe) = ("user", "password", true));
            WaitFor(() => center.ConnectionStatus == ConnectionStatus.Connected);
            // The first app is fully stopped before a second one starts on the same settings
            // folder.
            Assert.True(Task.Run(app.Stop).Wait(5000));
            app.Dispose();

            center = new ActionCenter(ClientType.Headless);
            app = new Headless(Factory(settings, center, false));
            try
            {
                app.Run();
                // No step is answered here; the sign-in comes from what the first run stored.
                WaitFor(() => center.ConnectionStatus == ConnectionStatus.Connected);

                // The stored display name goes on by itself; the reason shows where the user answers.
                center.Logout(new ErrorMessage("Sign-in failed."));
                WaitFor(() => center.GetPendingConsumerActions().OfType<CredentialsLoginAction>().Any(step => step.ErrorMessage?.Message == "Sign-in failed."));
            }
            finally
            {
                Assert.True(Task.Run(app.Stop).Wait(5000));
                app.Dispose();
            }
        }

        [Fact]
        public void TheMfaCodeStepAndPromptCarryTheSeedToEnrol()
        {
            using var hosts = new StandInHosts("user", "password", options: new StandInOptions { OnBoarding = "otp" });
            hosts.Start();
            var center = new ActionCenter(ClientType.Headless);
            // An Empower contract over the same center, used to read the view and answer it the
            // way an interface would.
            var empower = new EmpowerIncomingContractLogic(new EmpowerActionCenter(center));
            var rpc = new EmpowerRpcService(empower);
            var app = new Headless(Factory(new SettingsFolderFactory(TempFolder()), center, false));
            try
            {
                app.Run();
                Answer<SetDisplayNameAction>(center, step => step.DisplayName = "Ann");
                Answer<ControllerUrlLoginAction>(center, step => step.ControllerUrlDisplayString = hosts.ControllerUrl.ToString());
                Answer<TrustCertificateAction>(center, step => step.Accepted = true);
                Answer<IdentityProviderLoginAction>(center, step => step.SelectListProvider = step.Providers.Single(provider => provider.Name == "local"));
                Answer<CredentialsLoginAction>(center, step => (step.Username, step.Password) = ("user", "password"));
                LoginViewContract step = null;
                WaitFor(() => (step = empower.GetView() as LoginViewContract)?.Step == "mfaCode");
                // The otpauth URL carries the same seed the step shows, so either can be used to
                // enrol.
                Assert.Contains($"secret={step.Secret}", step.OtpAuthUrl);
                // A current code from the seed answers the step.
                rpc.loginMfaCode(ControllerClient.Totp(step.Secret));
                WaitFor(() => center.ConnectionStatus == ConnectionStatus.Connected && hosts.Gateway.Calls.Contains("login"));

                // Prompts an OTP check while connected. The prompt carries a seed too.
                hosts.Gateway.Notify("on_otp_authentication", new { message = "Code", claimSuffix = "s", providerId = hosts.ProviderId.ToString(), actionIdentifier = "a", displayName = "Local" });
                PromptContract prompt = null;
                WaitFor(() => (prompt = (empower.GetView() as ConnectedViewContract)?.Prompts.SingleOrDefault() as PromptContract) != null);
                rpc.respondMfaCode(prompt.Id, ControllerClient.Totp(prompt.Secret));
                // The answered prompt leaves no pending actions.
                WaitFor(() => !center.GetPendingConsumerActions().Any());
            }
            finally
            {
                Assert.True(Task.Run(app.Stop).Wait(5000));
                app.Dispose();
            }
        }

        [Fact]
        public void RequestsBeforeSignInLeaveTheSignInRunning()
        {
            var center = new ActionCenter(ClientType.Headless);
            var app = new Headless(Factory(new SettingsFolderFactory(TempFolder()), center, false));
            app.Run();
            WaitFor(() => center.GetPendingConsumerActions().OfType<SetDisplayNameAction>().Any(), 5);

            // Asked for before any sign-in has started.
            center.ReinitializeConnections();
            // Nothing of a session exists yet, so the logout is refused and the loop goes on.
            center.Logout(new ErrorMessage("bye"), true);
            // Gives the logic time to act on the requests before the status is checked.
            Thread.Sleep(1000);
            Assert.Equal(ConnectionStatus.NotConnected, center.ConnectionStatus);
            // Ready is still accepted before sign-in, and marks the consumer to be notified.
            center.Ready(new ReadyParams());
            Assert.True(center.ShouldNotifyConsumer);

            Assert.True(Task.Run(app.Stop).Wait(5000));
            app.Dispose();
        }
    }
}
