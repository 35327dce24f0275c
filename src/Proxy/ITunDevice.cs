using Shared.Client.Logic.Components.TunDriver.Interfaces;

namespace Shared.Proxy
{
    /// <summary>
    /// The tunnel the client's sites are reached through: it is deployed with the sites and the
    /// certificates, reports each site's state and carries the sites' control channels.
    /// </summary>
    public interface ITunDevice : ITunDriverControlChannelCommunication
    {
        event OnProxySiteStatusChangedDelegate OnSiteStatusChanged;

        /// <summary>
        /// Connects every site of the deployment JSON (a VpnDeployment) with the client
        /// certificate (base64 PKCS#12) and the CA. An equal deployment is ignored.
        /// </summary>
        void Deploy(string deploymentJson, string p12, string ca);

        /// <summary>
        /// Reconnects every site of the current deployment.
        /// </summary>
        void Restart();

        /// <summary>
        /// Closes every site and forgets the deployment.
        /// </summary>
        void Logout(bool undeploy = true);
    }
}
