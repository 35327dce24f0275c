/*
 * Maps one site in the authorization answer: token and API versions, id and name, an SPA key, the
 * VPN protocol name, its gateways, its routing and its entitlement token as a string.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class SiteInfoContract
    {
        [DataMember(Name = "tokenVersion")]
        public int TokenVersion { get; set; }

        [DataMember(Name = "apiVersion")]
        public int ApiVersion { get; set; }

        /// <summary>
        /// The keys id and name map to SiteId and SiteName.
        /// </summary>
        [DataMember(Name = "id")]
        public string SiteId { get; set; }

        [DataMember(Name = "name")]
        public string SiteName { get; set; }

        [DataMember(Name = "spaKey")]
        public string SpaKey { get; set; }

        [DataMember(Name = "vpnProtocol")]
        public string VpnProtocol { get; set; }

        [DataMember(Name = "gateways")]
        public List<GatewayContract> Gateways { get; set; }

        [DataMember(Name = "routing")]
        public RoutingContract Routing { get; set; }

        /// <summary>
        /// Held as a raw string here, not parsed into an EntitlementTokenContract.
        /// </summary>
        [DataMember(Name = "entitlementToken")]
        public string EntitlementToken { get; set; }
    }
}
