using System.Collections.Generic;

namespace Shared.Client.Tokens
{
    /// <summary>
    /// The site an entitlement token is for, as the authorization response describes it. Route
    /// lists may be null; Gateways never is.
    /// </summary>
    public class SiteInfo
    {
        public SiteInfo(string id, string name, string spaKey, int apiVersion, List<string> routes, List<string> excludedRoutes,
            bool entitlementBasedRouting, List<GatewayInfo> gateways)
        {
            Id = id;
            Name = name;
            SpaKey = spaKey;
            ApiVersion = apiVersion;
            Routes = routes;
            ExcludedRoutes = excludedRoutes;
            EntitlementBasedRouting = entitlementBasedRouting;
            Gateways = gateways;
        }

        public string Id { get; }

        public string Name { get; }

        public string SpaKey { get; }

        public int ApiVersion { get; }

        public List<string> Routes { get; }

        public List<string> ExcludedRoutes { get; }

        public bool EntitlementBasedRouting { get; }

        public List<GatewayInfo> Gateways { get; }
    }
}
