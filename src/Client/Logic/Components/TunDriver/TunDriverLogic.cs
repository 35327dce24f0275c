using System;
using System.Linq;
using Shared.Base.Types;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Debug;
using Shared.Proxy;
using Shared.Utility.Json;

namespace Shared.Client.Logic.Components.TunDriver
{
    /// <summary>
    /// Connects the session's site configuration and the tunnel: each new configuration is
    /// deployed on the next Process, and every status the tunnel reports is handed to the site
    /// status provider as a copy of its own. A configuration without sites takes the tunnel down.
    /// The tunnel's routes and DNS cannot be checked from here.
    /// </summary>
    public class TunDriverLogic : IDisposable
    {
        private readonly ITunDevice _tunDevice;
        private readonly ISiteStatusProvider _siteStatusProvider;
        private readonly object _lock = new object();
        private SiteConfig _configToDeploy;
        private bool _allSitesUp = true;

        public event Action<LiveTunServiceContract> OnTunDriverSettingsChanged;

        public TunDriverLogic(ITunDevice tunDevice, ISiteStatusProvider siteStatusProvider)
        {
            _tunDevice = tunDevice;
            _siteStatusProvider = siteStatusProvider;
            // A configuration built before this logic existed is deployed as well.
            _configToDeploy = siteStatusProvider.SiteConfig;

            _siteStatusProvider.OnSiteConfigUpdated += HandleSiteConfigUpdated;
            _tunDevice.OnSiteStatusChanged += HandleSiteStatusChanged;
        }

        /// <summary>
        /// Working while a configuration waits to be deployed or a deployed site is not up.
        /// </summary>
        public LogicStatus Status
        {
            get
            {
                lock (_lock)
                {
                    return _configToDeploy == null && _allSitesUp ? LogicStatus.Idle : LogicStatus.Working;
                }
            }
        }

        /// <summary>
        /// Connected while the tunnel holds a deployment with sites.
        /// </summary>
        public LiveTunServiceContract TunSettings { get; private set; } = new LiveTunServiceContract();

        /// <summary>
        /// Deploys the newest configuration, if one is waiting. The deployment runs here and not
        /// in the configuration event, because that event is raised under the site status
        /// provider's lock, which the tunnel's status reports also need.
        /// </summary>
        public void Process(Time currentTime)
        {
            SiteConfig siteConfig;
            lock (_lock)
            {
                siteConfig = _configToDeploy;
                _configToDeploy = null;
            }

            if (siteConfig == null)
            {
                return;
            }

            bool connected;
            if (siteConfig.Sites.Count == 0)
            {
                Log.Info("The site configuration has no sites. Taking the tunnel down.");
                _tunDevice.Logout();
                connected = false;
            }
            else
            {
                Log.Info($"Deploying {siteConfig.Sites.Count} sites to the tunnel.");
                var deployment = Serializer.ToJson(SiteConfigToDeploy.CreateDeployment(siteConfig));
                _tunDevice.Deploy(deployment, siteConfig.ClientCertificateP12, siteConfig.CaCert);
                // The tunnel refuses a deployment without both certificates.
                connected = siteConfig.ClientCertificateP12 != null && siteConfig.CaCert != null;
            }

            _siteStatusProvider.HasChangesToDeploy = false;
            UpdateTunSettings(connected);
        }

        /// <summary>
        /// Reconnects every site of the current deployment.
        /// </summary>
        public void ReinitializeConnections()
        {
            _tunDevice.Restart();
        }

        /// <summary>
        /// Takes the tunnel down and stops following the configuration.
        /// </summary>
        public void Dispose()
        {
            _siteStatusProvider.OnSiteConfigUpdated -= HandleSiteConfigUpdated;
            _tunDevice.OnSiteStatusChanged -= HandleSiteStatusChanged;
            _tunDevice.Logout();
            UpdateTunSettings(false);
        }

        private void HandleSiteConfigUpdated(SiteConfig siteConfig)
        {
            lock (_lock)
            {
                _configToDeploy = siteConfig;
            }
        }

        /// <summary>
        /// The tunnel passes the same, changing instance every time, so the provider gets a copy
        /// it can compare the next report with.
        /// </summary>
        private void HandleSiteStatusChanged(Sites.Types.Sites sites, string ip4, string ip6)
        {
            var copy = new Sites.Types.Sites();
            foreach (var entry in sites.Statuses)
            {
                var status = entry.Value;
                copy.Statuses[entry.Key] = new SiteStatus
                {
                    SiteState = status.SiteState,
                    ErrorCode = status.ErrorCode,
                    Error = status.Error,
                    Status = status.Status,
                    Gateway = status.Gateway,
                    Host = status.Host,
                    Ip = status.Ip,
                    ProtocolVersion = status.ProtocolVersion
                };
            }

            lock (_lock)
            {
                _allSitesUp = copy.Statuses.Values.All(status => status.SiteState == SiteState.Up);
            }

            _siteStatusProvider.Sites = copy;
        }

        private void UpdateTunSettings(bool connected)
        {
            if (TunSettings.Connected == connected)
            {
                return;
            }

            TunSettings = new LiveTunServiceContract {Connected = connected};
            OnTunDriverSettingsChanged?.Invoke(TunSettings);
        }
    }
}
