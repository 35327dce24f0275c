/*
 * Builds a Site from one entitlement token by combining its routes, the allocated IPv4 and IPv6
 * addresses, its gateways and the given SPA settings.
 */
namespace Shared.Client.Logic.Provider
{
    using System.Collections.Generic;
    using System.Linq;
    using Components.Gateway.Types;
    using Components.Sites.Types;
    using Spa;
    using Tokens;

    public static class SiteParser
    {
        public static Site CreateSite(EntitlementToken entitlementToken, SpaConfigWithMode spaConfigWithMode)
        {
            var siteName = entitlementToken.SiteInfo.Name;
            // Missing route lists become empty lists, so Site never receives null.
            var routes = entitlementToken.SiteInfo.Routes ?? new List<string>();
            var excludedRoutes = entitlementToken.SiteInfo.ExcludedRoutes ?? new List<string>();

            var ipv4 = entitlementToken.EntitlementInfo.AllocatedIpv4;
            var ipv6 = entitlementToken.EntitlementInfo.AllocatedIpv6;
            // The protocol enum is passed on as lowercase text, so a value named Tls would become
            // "tls".
            var gateways =
                entitlementToken.SiteInfo.Gateways.Select(gatewayInfo =>
                    new Gateway(gatewayInfo.Name, gatewayInfo.VpndUrl, gatewayInfo.VpnProtocol.ToString().ToLower(),
                        gatewayInfo.Weight)).ToList();

            return new Site(siteName, ipv4, ipv6, gateways, entitlementToken.SiteInfo.EntitlementBasedRouting,
                routes, excludedRoutes, spaConfigWithMode);
        }
    }
}
