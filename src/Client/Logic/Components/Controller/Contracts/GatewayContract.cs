using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    /// <summary>
    /// One gateway of a site: its id (name), the tunnel address, the control channel URL and its
    /// weight among the site's gateways.
    /// </summary>
    [DataContract]
    public class GatewayContract
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "vpndUrl")]
        public string VpndUrl { get; set; }

        [DataMember(Name = "controlChannelUrl")]
        public string ControlChannelUrl { get; set; }

        [DataMember(Name = "weight")]
        public int Weight { get; set; }
    }
}
