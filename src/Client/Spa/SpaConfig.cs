using System.Runtime.Serialization;

namespace Shared.Client.Spa
{
    /// <summary>
    /// Single Packet Authorization identity (key name and key) of a controller or a site. It is only
    /// carried and stored here; the knock itself is the TLS library's job, and the TLS replacement
    /// in stubs/Native sends none.
    /// </summary>
    [DataContract]
    public class SpaConfig
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "key")]
        public string Key { get; set; }

        /// <summary>
        /// The client's own SPA identity, used for a controller URL that brings none. This source
        /// holds no built-in key, so name and key are empty.
        /// </summary>
        public static SpaConfig BuiltIn()
        {
            return new SpaConfig();
        }

        /// <summary>
        /// A config without a key knocks in mode "none"; one with a key in "udp-tcp", the mode
        /// OpenSslSocket uses for the controller.
        /// </summary>
        public SpaConfigWithMode ToSpaConfig()
        {
            return new SpaConfigWithMode
            {
                Mode = string.IsNullOrEmpty(Key) ? "none" : "udp-tcp",
                Name = Name,
                Key = Key
            };
        }
    }
}
