using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Base.Types;
using Shared.Client.Logic.Components.ClientApps;
using Shared.Client.Logic.Components.ControlChannel.Factory;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Gateway.Factory;
using Shared.Client.Logic.Components.Gateway.Interfaces;
using Shared.Client.Logic.Components.Gateway.Types;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Client.Logic.Components.TunDriver.Contracts;
using Shared.Client.Logic.Components.TunDriver.Interfaces;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Provider;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Tokens;
using Shared.Proxy;
using Shared.Vpn;
using Xunit;

namespace Shared.Tests.Gateway
{
    /// <summary>
    /// A gateway logic talking through the tunnel's control channel to a scripted gateway, on a
    /// clock the test sets.
    /// </summary>
    public class GatewayRulesTests
    {
        /// <summary>
        /// Each row gives the error code of the first login, the token states it should leave, and
        /// how many logins there should be at time 0 and after 5.5 s.
        /// </summary>
        [Theory]
        [InlineData(0, TokenValidity.Valid, TokenValidity.Valid, 2, 2)] // no session: login again at once
        [InlineData(1, TokenValidity.Valid, TokenValidity.Valid, 1, 2)] // server error: after the backoff
        [InlineData(9, TokenValidity.Valid, TokenValidity.Valid, 1, 2)] // device claims refused: same
        [InlineData(3, TokenValidity.NeedsRefresh, TokenValidity.Valid, 1, 1)] // waits for a new claims token
        [InlineData(5, TokenValidity.Expired, TokenValidity.Expired, 1, 1)] // waits for the controller
        [InlineData(6, TokenValidity.Valid, TokenValidity.Expired, 1, 1)]
        public void RefusedLoginSetsTokenStateAndDecidesTheRetry(int code, TokenValidity claims, TokenValidity entitlement, int loginsAtOnce, int loginsAfterBackoff)
        {
            // Only the first call gets the error. Every later call succeeds.
            var gateway = new ScriptedGateway(call => call == 1 ? Error(code) : true);
            var (logic, tokens) = CreateLogic(gateway);

            // The token states are read only once the logic is working, after it has handled the
            // refusal.
            PollUntil(logic, 0, () => logic.Status == LogicStatus.Working);
            Assert.Equal(claims, tokens.ClaimsTokenValidity);
            Assert.Equal(entitlement, tokens.EntitlementTokensValidity);
            PollUntil(logic, 0, () => gateway.Calls.Count >= loginsAtOnce);
            // One more poll at the same time proves that no further login happens until the clock
            // moves.
            Poll(logic, 0);
            Assert.Equal(loginsAtOnce, gateway.Calls.Count);

            // 5.5 s is past the first backoff, which the tunnel-down test pins at 5 s.
            PollUntil(logic, 5.5, () => gateway.Calls.Count >= loginsAfterBackoff);
            Poll(logic, 5.5);
            Assert.Equal(Enumerable.Repeat("login", loginsAfterBackoff), gateway.Calls);
        }

        [Fact]
        public void RejectedLoginsAreRetriedWithGrowingDelays()
        {
            // Every login is answered with false.
            var gateway = new ScriptedGateway(call => false);
            var (logic, _) = CreateLogic(gateway);

            PollUntil(logic, 0, () => logic.Status == LogicStatus.Working);
            PollUntil(logic, 5.5, () => gateway.Calls.Count == 2);
            // The second refusal arrives on the channel's thread; the next wait is twice as long.
            Thread.Sleep(100);
            Poll(logic, 5.5);
            // The second refusal is handled at 5.5, so the doubled 10 s wait ends at 15.5. A poll
            // at 14 is too early and 16 is past it.
            Poll(logic, 14);
            Assert.Equal(2, gateway.Calls.Count);
            PollUntil(logic, 16, () => gateway.Calls.Count == 3);
        }

        [Fact]
        public void TokensChangedDuringLoginAreSentAsUpdateAndARejectedUpdateIsRetriedAfterTheBackoff()
        {
            // These are declared before the script so it can capture tokens, which is only
            // assigned once the logic exists.
            ScriptedGateway gateway = null;
            TokenProvider tokens = null;
            gateway = new ScriptedGateway(call =>
            {
                // The first call swaps the claims token while the login is still in flight.
                if (call == 1)
                {
                    // A token arrives while the login is on its way.
                    tokens.ClaimsToken = new ClaimsToken("claims-2", new ClaimsTokenInfo("c2", "CN=user", null, null, "user"));
                }

                // Only the second call, the first token update, is refused.
                return call != 2;
            });
            IGatewayLogic logic;
            (logic, tokens) = CreateLogic(gateway);

            PollUntil(logic, 0, () => logic.Status == LogicStatus.Working);
            Assert.Equal(new[] {"login", "update-tokens"}, gateway.Calls);
            // Params[1] holds the update's parameters, and they must carry the token that came in
            // during the login.
            Assert.Equal("claims-2", (string)gateway.Params[1]["claimsToken"]);

            // The refused update is sent again after the backoff, and once it succeeds the logic
            // goes idle.
            PollUntil(logic, 5.5, () => logic.Status == LogicStatus.Idle);
            Assert.Equal(new[] {"login", "update-tokens", "update-tokens"}, gateway.Calls);
        }

        [Fact]
        public void ALostChannelIsOpenedAgainWithALogin()
        {
            var gateway = new ScriptedGateway(call => true);
            var (logic, _) = CreateLogic(gateway);
            PollUntil(logic, 0, () => gateway.Calls.Count == 1 && logic.Status == LogicStatus.Idle);

            // "S" is the site name passed to CreateGatewayLogic.
            gateway.FailSite();
            // The clock stays at 0, so a lost channel is logged into again without waiting for a
            // backoff.
            PollUntil(logic, 0, () => gateway.Calls.Count == 2);
            Assert.Equal(new[] {"login", "login"}, gateway.Calls);
        }

        [Fact]
        public void LoginsOverATunnelThatIsDownAreRetriedWithGrowingDelays()
        {
            var gateway = new ScriptedGateway(call => true) {Down = true};
            var (logic, _) = CreateLogic(gateway);

            PollUntil(logic, 0, () => logic.Status == LogicStatus.Working);
            // At 4.9 s the first 5 s backoff has not yet run out.
            Poll(logic, 4.9);
            PollUntil(logic, 5, () => gateway.Calls.Count == 2);
            // The failure is collected on the next poll; the next wait is twice as long.
            Thread.Sleep(100);
            Poll(logic, 5);
            // The second failure is collected at 5, so the next wait of 10 s ends at 15. A poll at
            // 14.9 must not log in.
            Poll(logic, 14.9);
            Assert.Equal(2, gateway.Calls.Count);

            gateway.Down = false;
            // With the tunnel back up, the third login at 15 succeeds and the logic goes idle.
            PollUntil(logic, 15, () => gateway.Calls.Count == 3 && logic.Status == LogicStatus.Idle);
        }

        /// <summary>
        /// ScriptedGateway puts a JObject answer under "error" rather than "result".
        /// </summary>
        private static JObject Error(int code)
        {
            return new JObject {{"code", code}, {"message", "refused"}};
        }

        private static (IGatewayLogic, TokenProvider) CreateLogic(ScriptedGateway gateway)
        {
            // The site and gateway names "S" and "G" must match the ones given to
            // CreateGatewayLogic below. The entitlement token is bound to this site.
            var site = new SiteInfo("site-id", "S", null, 1, null, null, false,
                new List<GatewayInfo> {new GatewayInfo("G", "gw:443", VpnProtocol.Tls, 1, new Uri("https://gw/"))});
            var tokens = new TokenProvider
            {
                ClaimsToken = new ClaimsToken("claims-1", new ClaimsTokenInfo("c1", "CN=user", null, null, "user")),
                AuthorizationData = new AuthorizationData(new List<EntitlementToken> {new EntitlementToken("entitlement-1", "e1", site, new EntitlementInfo(null, null))},
                    new List<RingfenceRuleContract>(), false, null, null)
            };
            // The scripted gateway stands behind the text communication factory, so the logic's
            // messages go through the same factory as the tunnel's.
            var factory = new GatewayLogicFactory(new TunDriverTextCommunicationFactory(gateway), new TimeoutSettings(), tokens, new DeviceClaims(),
                new CertificateProvider(null, tokens), new Statuses(), new Remedies());
            return (factory.CreateGatewayLogic(0, "S", "G", new ClientAppSource()), tokens);
        }

        private static void Poll(IGatewayLogic logic, double seconds)
        {
            // Seconds are counted from 1000 on the logic's clock, so Poll(logic, 5.5) passes
            // Time(1005.5).
            logic.Process(new Time(1000 + seconds));
        }

        /// <summary>
        /// Polls at one point of the test's clock while the answers arrive on their own threads.
        /// </summary>
        private static void PollUntil(IGatewayLogic logic, double seconds, Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                // The limit is 5 s of real time, whatever the test's clock shows.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5), "The gateway logic did not get there.");
                Poll(logic, seconds);
                // The short sleep lets answers raised on the channel's threads arrive between
                // polls.
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// The tunnel's control channel with a gateway behind it that answers each call with the
        /// script's result (true, false or an error object) for the call's number.
        /// </summary>
        private class ScriptedGateway : ITunDriverControlChannelCommunication
        {
            private readonly Func<int, object> _script;

            public ScriptedGateway(Func<int, object> script)
            {
                _script = script;
            }

            public event OnProxyControlChannelMessageReceivedDelegate OnControlChannelMessageReceived;

            public event OnProxyControlChannelErrorReceivedDelegate OnControlChannelErrorReceived;

            public List<string> Calls { get; } = new List<string>();

            public List<JObject> Params { get; } = new List<JObject>();

            /// <summary>
            /// The tunnel is down: each message is reported back as not sent, as the tunnel does.
            /// </summary>
            public bool Down { get; set; }

            public void SendToServer(TunDriverControlChannelMessageContract contract)
            {
                var message = (JObject)contract.Message;
                var method = (string)message["method"];
                // The test reads Calls from its own thread while calls are added here.
                lock (Calls)
                {
                    Calls.Add(method);
                    Params.Add((JObject)message["params"]);
                }

                if (Down)
                {
                    // A failed send raises no reply, only the error for the message's site.
                    OnControlChannelErrorReceived?.Invoke(contract.SiteId);
                    return;
                }

                // After the add, Calls.Count is this call's number, counting from 1.
                var answer = _script(Calls.Count);
                // The reply carries the request's id so the logic can match it to its call.
                var reply = new JObject {{"jsonrpc", "2.0"}, {"id", message["id"]}};
                reply.Add(answer is JObject ? "error" : "result", JToken.FromObject(answer));
                OnControlChannelMessageReceived?.Invoke(contract.SiteId, reply);
            }

            public void FailSite()
            {
                OnControlChannelErrorReceived?.Invoke("S");
            }
        }

        private class DeviceClaims : IUntrustedClaimsTokenConsumer
        {
            /// <summary>
            /// Subscribers are ignored, so the device claims never change.
            /// </summary>
            public event Action<UntrustedClaimsToken> OnUntrustedClaimsTokenUpdated { add { } remove { } }

            public UntrustedClaimsToken UntrustedClaimsToken { get; } = new UntrustedClaimsToken(new Dictionary<string, object> {{"os", "linux"}});
        }

        private class Remedies : IRemedyConsumer
        {
            public void Consume(IRemedyControlChannelAction remedy) { }
        }

        private class Statuses : ISiteStatusProvider
        {
            public event SiteConfigUpdated OnSiteConfigUpdated { add { } remove { } }
            public event VpndDisconnectedDelegate OnVpndDisconnected { add { } remove { } }
            public event VpndConnectedDelegate OnVpndConnected { add { } remove { } }
            public SiteConfig SiteConfig => null;
            public bool HasChangesToDeploy { set { } }

            public Sites Sites { set { } }

            public void AddDisconnectedSites(DisconnectedGateway disconnectedGateway) { }
        }

        // The tunnel device's own control frames and proxy script, on plain input.

        [Fact]
        public void AControlMessageSentInFragmentsArrivesWhole()
        {
            var device = new ProxyTunDevice();
            var site = new VpnProxySite(new VpnSite {Name = "S"}, device);
            object received = null;
            device.OnControlChannelMessageReceived += (name, message) => received = message;
            // 65529 bytes in the first fragment, the last 3 in the second.
            var text = "{\"method\":\"on_x\",\"params\":\"" + new string('a', 65532 - 29) + "\"}";
            var data = Encoding.ASCII.GetBytes(text);
            foreach (var (offset, length) in new[] {(0, 65529), (65529, 3)})
            {
                // rest is the number of bytes still to come after this fragment: 3 after the first
                // and 0 after the second.
                var rest = data.Length - offset - length;
                // The 16-bit length counts the six header bytes after it plus the payload. 65529 +
                // 6 = 65535 is the largest that fits.
                var frame = new byte[] {0xFA, 0x08, (byte)((length + 6) >> 8), (byte)(length + 6), 0x07, 0x00, 0, 0, (byte)(rest >> 8), (byte)rest}
                    .Concat(data.Skip(offset).Take(length)).ToArray();
                site.HandleControlPacket(frame, frame.Length, true);
            }

            // The received object, written without formatting, must equal the sent text, so no
            // bytes were lost or doubled at the split.
            Assert.Equal(text, ((JObject)received).ToString(Formatting.None));
        }

        [Theory]
        [InlineData("2001:470::", true)]
        [InlineData("2001:db8::", false)] // the documentation prefix
        public void APushedIp6RouteIsTakenUnlessItIsTheDocumentationPrefix(string address, bool taken)
        {
            var site = new VpnProxySite(new VpnSite {Name = "S", Ip6 = "fd00::2", EntitlementBasedRouting = true}, new ProxyTunDevice());
            // The length 19 covers the three bytes before the 16 address bytes. The byte 32 is the
            // prefix length that shows up as "/32".
            var frame = new byte[] {0xFA, 0x05, 0, 19, 0x00, 0x06, 32}.Concat(IPAddress.Parse(address).GetAddressBytes()).ToArray();
            site.HandleControlPacket(frame, frame.Length, true);
            Assert.Equal(taken, site.DynamicRoutes.Contains(address + "/32"));
        }

        [Fact]
        public void TheOnlyEnabledProxyIsInTheProxyScript()
        {
            var config = new OsProxyConfig {HttpsProxy = new ProxyProperties("proxy", "8443", true)};
            // Only the HTTPS proxy is set, and it is enabled.
            Assert.Contains("PROXY proxy:8443", config.GetProxyAutoConfigScript());
        }
    }
}
