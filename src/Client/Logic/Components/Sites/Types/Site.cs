namespace Shared.Client.Logic.Components.Sites.Types
{
    using System.Collections.Generic;
    using System.Linq;
    using Gateway.Types;
    using Spa;

    /// <summary>
    /// One site of the tunnel configuration: the addresses the entitlement allocated, the
    /// gateways to reach it through and the routes to send there. It is not the site the user
    /// interfaces show (Ui.Types.Site) and says nothing about the tunnel's state.
    /// </summary>
    public class Site
    {
        public Site(string name, string ipv4, string ipv6, List<Gateway> gateways, bool entitlementBasedRouting,
            List<string> routes, List<string> excludedRoutes, SpaConfigWithMode spa)
        {
            Name = name;
            Ipv4 = ipv4;
            Ipv6 = ipv6;
            Gateways = gateways;
            EntitlementBasedRouting = entitlementBasedRouting;
            Routes = routes;
            ExcludedRoutes = excludedRoutes;
            Spa = spa;
        }

        public string Name { get; }

        /// <summary>
        /// Null when the site allocated no address of this family.
        /// </summary>
        public string Ipv4 { get; }

        public string Ipv6 { get; }

        public List<Gateway> Gateways { get; }

        /// <summary>
        /// Routes the gateway announces are added to the static ones.
        /// </summary>
        public bool EntitlementBasedRouting { get; }

        /// <summary>
        /// "address/prefix" entries.
        /// </summary>
        public List<string> Routes { get; }

        public List<string> ExcludedRoutes { get; }

        public SpaConfigWithMode Spa { get; }

        public override string ToString()
        {
            return $"Name: {Name}, Ipv4: {Ipv4}, Ipv6: {Ipv6}, Gateways: [{string.Join("; ", Gateways.Select(gateway => gateway.ToString()))}], " +
                   $"EntitlementBasedRouting: {EntitlementBasedRouting}, Routes: [{string.Join(", ", Routes)}], ExcludedRoutes: [{string.Join(", ", ExcludedRoutes)}], SpaMode: {Spa?.Mode}";
        }
    }
}
