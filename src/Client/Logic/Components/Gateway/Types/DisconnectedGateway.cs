/*
 * Serializable pair of a site id and a gateway id, sent under the names site-id and gw-id; its id
 * field is set to the same fixed literal for every instance.
 */
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Gateway.Types
{
    [DataContract]
    public class DisconnectedGateway
    {
        [DataMember(Name="id")]
        public readonly string ConfigId;

        [DataMember(Name = "site-id")]
        public readonly string SiteId;

        [DataMember(Name = "gw-id")]
        public readonly string GatewayId;

        public DisconnectedGateway(string siteId, string gatewayId)
        {
            this.ConfigId = "staticid";
            this.SiteId = siteId;
            this.GatewayId = gatewayId;
        }
    }
}
