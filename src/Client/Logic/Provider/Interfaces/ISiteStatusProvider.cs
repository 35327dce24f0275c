using Shared.Client.Logic.Components.Gateway.Types;
using Shared.Client.Logic.Components.Sites.Types;

namespace Shared.Client.Logic.Provider.Interfaces
{
    /// <summary>
    /// Builds the tunnel's site configuration, follows the tunnel's site statuses and tells when
    /// site tunnels go up or down. It cannot reach the tunnel itself: the tunnel driver logic
    /// deploys the configuration and reports the statuses.
    /// </summary>
    public interface ISiteStatusProvider
    {
        event SiteConfigUpdated OnSiteConfigUpdated;

        event VpndDisconnectedDelegate OnVpndDisconnected;

        event VpndConnectedDelegate OnVpndConnected;

        /// <summary>
        /// The configuration built last, or null.
        /// </summary>
        SiteConfig SiteConfig { get; }

        /// <summary>
        /// Set to false once the last configuration was handed to the tunnel.
        /// </summary>
        bool HasChangesToDeploy { set; }

        /// <summary>
        /// The tunnel's statuses; each assignment must be a new instance, as it is compared with
        /// the one before.
        /// </summary>
        Sites Sites { set; }

        void AddDisconnectedSites(DisconnectedGateway disconnectedGateway);
    }
}
