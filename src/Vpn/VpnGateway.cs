using System;
using System.Runtime.Serialization;

namespace Shared.Vpn
{
    /// <summary>
    /// One gateway of a deployed site: where its tunnel endpoint is, plus what the tunnel learnt
    /// about it at run time (when it failed, how healthy its apps are), which is not deployed.
    /// </summary>
    [DataContract]
    public class VpnGateway
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "hostname")]
        public string Hostname { get; set; }

        [DataMember(Name = "port")]
        public int Port { get; set; }

        /// <summary>
        /// "tls" or "dtls".
        /// </summary>
        [DataMember(Name = "protocol")]
        public string Protocol { get; set; }

        [DataMember(Name = "weight")]
        public int Weight { get; set; }

        public DateTime DeadAt { get; set; }

        public uint AppsTotal { get; set; }

        public uint AppsUnhealthy { get; set; }

        public DateTime AppsHealthTime { get; set; }

        /// <summary>
        /// Compares the deployed fields only.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is VpnGateway other && Id == other.Id && Hostname == other.Hostname && Port == other.Port &&
                   Protocol == other.Protocol && Weight == other.Weight;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Id, Hostname, Port, Protocol, Weight);
        }
    }
}
