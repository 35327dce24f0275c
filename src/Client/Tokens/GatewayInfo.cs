using System;

namespace Shared.Client.Tokens
{
    /// <summary>
    /// One gateway of a site, as the authorization response lists it.
    /// </summary>
    public class GatewayInfo
    {
        public GatewayInfo(string name, string vpndUrl, VpnProtocol vpnProtocol, int weight, Uri controlChannelUrl)
        {
            Name = name;
            VpndUrl = vpndUrl;
            VpnProtocol = vpnProtocol;
            Weight = weight;
            ControlChannelUrl = controlChannelUrl;
        }

        /// <summary>
        /// The gateway's id.
        /// </summary>
        public string Name { get; }

        public string VpndUrl { get; }

        public VpnProtocol VpnProtocol { get; }

        public int Weight { get; }

        /// <summary>
        /// Null when the controller gave none.
        /// </summary>
        public Uri ControlChannelUrl { get; }
    }
}
