using System.Runtime.Serialization;

namespace Shared.Client.Spa
{
    /// <summary>
    /// An SPA identity with the knock mode handed to the TLS library for a site's gateways
    /// ("none" or "udp-tcp"); the TLS replacement in stubs/Native ignores it.
    /// </summary>
    [DataContract]
    public class SpaConfigWithMode
    {
        [DataMember(Name = "mode")]
        public string Mode { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "key")]
        public string Key { get; set; }
    }
}
