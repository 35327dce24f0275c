using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.TunDriver.Contracts
{
    /// <summary>
    /// A control channel message for the tunnel to carry to the gateway of a site.
    /// </summary>
    [DataContract]
    public class TunDriverControlChannelMessageContract
    {
        /// <summary>
        /// The site's name.
        /// </summary>
        [DataMember(Name = "siteId")]
        public string SiteId { get; set; }

        /// <summary>
        /// The JSON-RPC message as parsed JSON, not as text.
        /// </summary>
        [DataMember(Name = "message")]
        public object Message { get; set; }
    }
}
