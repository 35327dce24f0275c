using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Shared.Vpn
{
    /// <summary>
    /// What the proxy tunnel is told to connect: the sites and the DNS settings. Two deployments
    /// are equal when their deployed values are, so a deployment that only looks different is not
    /// deployed again. Certificates travel beside it, not in it.
    /// </summary>
    [DataContract]
    public class VpnDeployment
    {
        [DataMember(Name = "sites")]
        public List<VpnSite> Sites { get; set; } = new List<VpnSite>();

        [DataMember(Name = "dnsServers")]
        public List<string> DnsServers { get; set; }

        /// <summary>
        /// A "dns.server.&lt;server&gt;.&lt;domain&gt;" entry names the server for that domain.
        /// </summary>
        [DataMember(Name = "searchDomains")]
        public List<string> SearchDomains { get; set; }

        public override bool Equals(object obj)
        {
            return obj is VpnDeployment other && Sites.SequenceEqual(other.Sites) &&
                   SameItems(DnsServers, other.DnsServers) && SameItems(SearchDomains, other.SearchDomains);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Sites.Count, DnsServers?.Count, SearchDomains?.Count);
        }

        private static bool SameItems(List<string> items, List<string> otherItems)
        {
            return items == null || otherItems == null ? items == otherItems : items.SequenceEqual(otherItems);
        }
    }
}
