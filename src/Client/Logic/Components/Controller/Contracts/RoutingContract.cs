/*
 * Maps a site's routing: route strings, excluded route strings and a flag for entitlement-based
 * routing.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class RoutingContract
    {
        [DataMember(Name = "routes")]
        public List<string> Routes { get; set; }

        [DataMember(Name = "entitlementBasedRouting")]
        public bool EntitlementBasedRouting { get; set; }

        /// <summary>
        /// Kept separate from Routes; this type does not merge or subtract the two lists.
        /// </summary>
        [DataMember(Name = "excludedRoutes")]
        public List<string> ExcludedRoutes { get; set; }
    }
}
