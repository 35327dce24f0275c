using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Shared.Base.Types;
using Shared.Client.Logic.Components.ControlChannel.Factory;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.Sites;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Client.Logic.Components.TunDriver;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Provider;
using Shared.Client.Tokens;
using Shared.Proxy;
using Shared.Tests.Controller;
using Shared.Utility.Json;
using StandIn.Hosts;
using Xunit;

namespace Shared.Tests.Gateway
{
    /// <summary>
    /// A signed-in client whose sites logic reaches the stand-in gateway through the proxy tunnel.
    /// </summary>
    public class GatewayEndToEndTests
    {
        [Fact]
        public void GatewayLoginAndTokenUpdateGoThroughTheTunnel()
        {
            using var session = new Session();
            // The gateway login happens only after the sites logic has gone idle at least once.
            session.PollUntil(() => session.Sites.Status == LogicStatus.Idle && session.Hosts.Gateway.Calls.Contains("login"));

            // The claims token is renewed outside the sites logic; it must notice and send the new
            // tokens to the gateway.
            session.Client.Tokens.ClaimsToken = session.Client.Api.CoreApi.RefreshClaimsToken(session.Client.Tokens.ClaimsToken);
            session.PollUntil(() => session.Hosts.Gateway.Calls.Count == 2 && session.Sites.Status == LogicStatus.Idle);
            // Exactly one login and one update, in that order.
            Assert.Equal(new[] {"login", "update-tokens"}, session.Hosts.Gateway.Calls);
        }

        [Fact]
        public void RevocationAndSessionRemovalReachTheTokens()
        {
            using var session = new Session();
            session.PollUntil(() => session.Sites.Status == LogicStatus.Idle && session.Hosts.Gateway.Calls.Contains("login"));
            var tokens = session.Client.Tokens;

            // Revocation with time left marks the entitlements as expiring, not expired.
            session.Hosts.Gateway.Notify("on_token_revocation", new {id = tokens.AuthorizationData.Tokens[0].TokenId, reason = "test", timeLeft = 30});
            session.PollUntil(() => tokens.EntitlementTokensValidity == TokenValidity.Expiring);
            // A removed session expires the claims token itself.
            session.Hosts.Gateway.Notify("on_session_removed", new {reason = "test"});
            session.PollUntil(() => tokens.ClaimsTokenValidity == TokenValidity.Expired);
        }

        [Fact]
        public void AShortTokenLifetimeLeadsToRenewal()
        {
            // 12 s is short enough for the token to reach Expiring within the 20 s poll limit.
            using var session = new Session(new StandInOptions { TokenLifetime = TimeSpan.FromSeconds(12) });
            session.PollUntil(() => session.Client.Tokens.ClaimsTokenValidity == TokenValidity.Expiring);
            Assert.Contains("login", session.Hosts.Gateway.Calls);
        }

        [Fact]
        public void TheTunnelsSiteStatusesReachTheSiteStatusProvider()
        {
            using var session = new Session();
            var events = new List<string>();
            session.Statuses.OnVpndConnected += site => events.Add("up " + site);
            session.Statuses.OnVpndDisconnected += site => events.Add("down " + site);
            session.PollUntil(() => session.Statuses.Sites.Statuses.TryGetValue("site", out var status) && status.SiteState == SiteState.Up);
            Assert.Equal(StandInGateway.Name, session.Statuses.Sites.Statuses["site"].Gateway);

            // The provider tells a change only by comparing with the statuses it got before.
            session.Hosts.Gateway.Dispose();
            // Disposing the gateway closes the tunnel, so the site is reported down.
            session.PollUntil(() => session.Statuses.Sites.Statuses["site"].SiteState == SiteState.Down);
            Assert.Equal(new[] {"down site"}, events);
        }

        [Fact]
        public void ARestartClosesTheTunnelsItReplacesAndADeployWaitsForIt()
        {
            using var session = new Session();
            // The first proxy site is looked up by VPN id 1.
            session.PollUntil(() => session.Device.GetProxySiteByVpnId(1) != null);
            var first = session.Device.GetProxySiteByVpnId(1);

            session.Device.Restart();
            var watch = Stopwatch.StartNew();
            var config = session.Statuses.SiteConfig;
            var deployment = SiteConfigToDeploy.CreateDeployment(config);
            deployment.DnsServers = new List<string> {"10.200.0.53"};
            session.Device.Deploy(Serializer.ToJson(deployment), config.ClientCertificateP12, config.CaCert);
            // The restart waits a second before it reconnects; the deploy runs after it.
            Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(1), $"The deploy took {watch.Elapsed}.");
            // The restart closed the tunnel it replaced, so its context is cleared.
            Assert.Equal(IntPtr.Zero, first.TunnelContext);
        }

        /// <summary>
        /// The stand-in hosts, a client signed in to their controller, and the tunnel driver and
        /// sites logic of the session as the business logic runs them.
        /// </summary>
        private sealed class Session : IDisposable
        {
            public readonly StandInHosts Hosts;
            public readonly ControllerClient Client = new ControllerClient();
            public readonly SiteStatusProvider Statuses;
            public readonly SitesLogic Sites;
            public readonly ProxyTunDevice Device;
            private readonly TunDriverLogic _tun;

            public Session(StandInOptions options = null)
            {
                // The client signs in before the site statuses and tunnel driver are built from
                // its tokens and certificates.
                Hosts = new StandInHosts("user", "password", options: options);
                Hosts.Start();
                var loginData = ControllerClient.LoginData("user", "password");
                loginData.ControllerUrl = new ControllerUrl(Hosts.ControllerUrl);
                Client.LoginApi.SetNewController(loginData.ControllerUrl, out _);
                Client.LoginApi.Login(loginData, new AuthenticationDisplayMessages("denied"));

                Device = new ProxyTunDevice();
                Statuses = new SiteStatusProvider(loginData.ControllerUrl, loginData.IdentityProvider, Client.Tokens, Client.Certificates, Client.Api, Client.Claims);
                _tun = new TunDriverLogic(Device, Statuses);
                Sites = new SitesLogicFactory(new TunDriverTextCommunicationFactory(Device), new TimeoutSettings(), Client.Tokens, Client.Claims, Client.Certificates)
                    .Create(Statuses, new Remedies());
                // The site configuration is fetched once before any polling pass uses it.
                Statuses.UpdateSiteConfig();
            }

            public void PollUntil(Func<bool> condition)
            {
                var watch = Stopwatch.StartNew();
                while (!condition())
                {
                    // Each condition may take at most 20 s.
                    Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "The session did not get there.");
                    var now = Time.GetTimeInSecondsSinceStart();
                    // The tunnel driver runs before the sites logic in each pass, at the same time
                    // value.
                    _tun.Process(now);
                    Sites.SynchronizeSites(Statuses.Sites, now);
                    Thread.Sleep(20);
                }
            }

            public void Dispose()
            {
                // Disposed in reverse order of creation, the hosts last, so nothing still polls a
                // host that is gone.
                Sites.Dispose();
                _tun.Dispose();
                Statuses.Dispose();
                Client.Dispose();
                Hosts.Dispose();
            }
        }

        /// <summary>
        /// Remedies are ignored; the sites logic only needs a consumer to pass them to.
        /// </summary>
        private class Remedies : IRemedyConsumer
        {
            public void Consume(IRemedyControlChannelAction remedy)
            {
            }
        }
    }
}
