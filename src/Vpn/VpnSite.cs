using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Shared.Client.Spa;

namespace Shared.Vpn
{
    /// <summary>
    /// One site as deployed to the proxy tunnel. A null address means the site allocated none of
    /// that family; the route lists are never null.
    /// </summary>
    [DataContract]
    public class VpnSite
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "ip4")]
        public string Ip4 { get; set; }

        [DataMember(Name = "ip6")]
        public string Ip6 { get; set; }

        /// <summary>
        /// "address/prefix" entries.
        /// </summary>
        [DataMember(Name = "routes")]
        public List<string> Routes { get; set; } = new List<string>();

        [DataMember(Name = "excludedRoutes")]
        public List<string> ExcludedRoutes { get; set; } = new List<string>();

        [DataMember(Name = "gateways")]
        public List<VpnGateway> Gateways { get; set; } = new List<VpnGateway>();

        [DataMember(Name = "spa")]
        public SpaConfigWithMode SpaConfigWithMode { get; set; }

        [DataMember(Name = "entitlementBasedRouting")]
        public bool EntitlementBasedRouting { get; set; }

        /// <summary>
        /// Lists compare element by element in order, so the same routes in another order make two
        /// sites unequal. Of the SPA config only Mode, Name and Key count, and two null configs are
        /// equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is VpnSite other && Name == other.Name && Ip4 == other.Ip4 && Ip6 == other.Ip6 &&
                   Routes.SequenceEqual(other.Routes) && ExcludedRoutes.SequenceEqual(other.ExcludedRoutes) &&
                   Gateways.SequenceEqual(other.Gateways) && EntitlementBasedRouting == other.EntitlementBasedRouting &&
                   SpaConfigWithMode?.Mode == other.SpaConfigWithMode?.Mode && SpaConfigWithMode?.Name == other.SpaConfigWithMode?.Name &&
                   SpaConfigWithMode?.Key == other.SpaConfigWithMode?.Key;
        }

        /// <summary>
        /// Uses list counts, not list contents, so sites that are equal always hash alike. The SPA
        /// config is left out because Equals compares only some of its members.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(Name, Ip4, Ip6, Routes.Count, Gateways.Count, EntitlementBasedRouting);
        }
    }
}
