namespace Shared.Client.Logic.Components.Sites
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Base.Types;
    using ClientApps;
    using Debug;
    using Gateway.Interfaces;
    using Types;
    using UiSite = Ui.Types.Site;

    /// <summary>
    /// Keeps one gateway logic for each site whose tunnel is up, through the gateway the tunnel
    /// reports, and polls them. A logic stays while its site is down, so it signs in again when
    /// the site comes back; it is replaced when the site comes up through another gateway and
    /// dropped with its site. Every gateway's app list goes to the one ClientAppSource.
    /// </summary>
    public class SitesLogic : IDisposable
    {
        private readonly IGatewayLogicFactory _gatewayLogicFactory;
        private readonly Dictionary<string, IGatewayLogic> _gatewayLogics = new Dictionary<string, IGatewayLogic>();
        private Sites _sites = new Sites();

        public SitesLogic(IGatewayLogicFactory gatewayLogicFactory)
        {
            _gatewayLogicFactory = gatewayLogicFactory;
        }

        public ClientAppSource ClientAppSource { get; } = new ClientAppSource();

        /// <summary>
        /// Working while a gateway logic is.
        /// </summary>
        public LogicStatus Status { get; private set; }

        public void SynchronizeSites(Sites sites, Time currentTime)
        {
            _sites = sites;
            foreach (var siteName in _gatewayLogics.Keys.Where(siteName => !sites.Statuses.ContainsKey(siteName)).ToList())
            {
                Log.Info($"Site '{siteName}' is no longer deployed.");
                RemoveGatewayLogic(siteName);
            }

            foreach (var entry in sites.Statuses)
            {
                var status = entry.Value;
                // Up comes from the gateway inside the tunnel, so the tunnel can carry the
                // control channel by then.
                if (status.SiteState != SiteState.Up || status.Gateway == null)
                {
                    continue;
                }

                if (_gatewayLogics.TryGetValue(entry.Key, out var gatewayLogic))
                {
                    if (gatewayLogic.GatewayName == status.Gateway)
                    {
                        continue;
                    }

                    Log.Info($"Site '{entry.Key}' is now connected through gateway '{status.Gateway}'.");
                    RemoveGatewayLogic(entry.Key);
                }

                gatewayLogic = _gatewayLogicFactory.CreateGatewayLogic(status.ProtocolVersion, entry.Key, status.Gateway, ClientAppSource);
                if (gatewayLogic == null)
                {
                    Log.Warn($"No entitlement names gateway '{status.Gateway}' of site '{entry.Key}'.");
                    continue;
                }

                _gatewayLogics[entry.Key] = gatewayLogic;
            }

            foreach (var gatewayLogic in _gatewayLogics.Values)
            {
                gatewayLogic.Process(currentTime);
            }

            Status = _gatewayLogics.Values.Any(gatewayLogic => gatewayLogic.Status == LogicStatus.Working) ? LogicStatus.Working : LogicStatus.Idle;
        }

        /// <summary>
        /// The sites of the last synchronization; a site counts as connected only while the
        /// tunnel is and its gateway reported the site ready.
        /// </summary>
        public List<UiSite> GetSites(bool tunConnected)
        {
            return _sites.Statuses.Select(entry =>
            {
                var connected = tunConnected && entry.Value.SiteState == SiteState.Up;
                return new UiSite {Name = entry.Key, Connected = connected, ConnectedGateway = connected ? entry.Value.Gateway : null};
            }).ToList();
        }

        public void Dispose()
        {
            foreach (var siteName in _gatewayLogics.Keys.ToList())
            {
                RemoveGatewayLogic(siteName);
            }
        }

        private void RemoveGatewayLogic(string siteName)
        {
            _gatewayLogics[siteName].Dispose();
            _gatewayLogics.Remove(siteName);
        }
    }
}
