using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Shared.Openssl;
using Shared.Vpn;

namespace Shared.Client.Logic.Components.Sites.Types
{
    /// <summary>
    /// Maps between the client's site configuration and status and the proxy tunnel's deployment
    /// and report. Only sites, gateways and DNS reach the proxy tunnel; DNS blocking, ringfence
    /// rules and the firewall and route checks have nothing to act on there.
    /// </summary>
    public static class SiteConfigToDeploy
    {
        private const int DefaultGatewayPort = 443;

        public static VpnDeployment CreateDeployment(SiteConfig siteConfig)
        {
            return new VpnDeployment
            {
                Sites = siteConfig.Sites.Select(site => new VpnSite
                {
                    Name = site.Name,
                    Ip4 = site.Ipv4,
                    Ip6 = site.Ipv6,
                    Routes = site.Routes,
                    ExcludedRoutes = site.ExcludedRoutes,
                    Gateways = site.Gateways.Select(CreateGateway).ToList(),
                    SpaConfigWithMode = site.Spa,
                    EntitlementBasedRouting = site.EntitlementBasedRouting
                }).ToList(),
                DnsServers = siteConfig.DnsServers,
                SearchDomains = siteConfig.DnsSearchDomains
            };
        }

        /// <summary>
        /// The status entry of the reporting site. Connect errors about the certificates become
        /// the TunDriverError the site status provider acts on; any other error is only described
        /// in Error.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, SiteStatus>> ConvertToSiteStatus(string site, string gwid, string gwhost, string gwip,
            TunSiteStatus status, SslErrorCode error, int protocolVersion)
        {
            var siteStatus = new SiteStatus
            {
                SiteState = status == TunSiteStatus.Up ? SiteState.Up : status == TunSiteStatus.Connected ? SiteState.Connected : SiteState.Down,
                Status = status == TunSiteStatus.Up ? "connected" : status == TunSiteStatus.Connected ? "connecting" : "disconnected",
                ErrorCode = ToErrorCode(error),
                Error = error == SslErrorCode.ERR_OK ? "" : error.ToString(),
                Gateway = gwid,
                Host = gwhost,
                Ip = gwip,
                ProtocolVersion = protocolVersion
            };
            return new[] {new KeyValuePair<string, SiteStatus>(site, siteStatus)};
        }

        private static int ToErrorCode(SslErrorCode error)
        {
            switch (error)
            {
                case SslErrorCode.ERR_WRONG_CERTIFICATE:
                case SslErrorCode.ERR_CERT_NAME_NOT_FOUND:
                    return (int)TunDriverError.InvalidCertificate;
                case SslErrorCode.ERR_CONNECT_CLIENT_CERT_ERROR:
                    return (int)TunDriverError.BadCertificate;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// The gateway address is a URL ("tls://host:port"), "host:port", "[ipv6]:port" or a bare
        /// host; a missing port is 443.
        /// </summary>
        private static VpnGateway CreateGateway(Gateway.Types.Gateway gateway)
        {
            var address = gateway.Address ?? "";
            string host;
            var port = DefaultGatewayPort;
            if (address.Contains("://") && Uri.TryCreate(address, UriKind.Absolute, out var url))
            {
                host = url.Host.Trim('[', ']');
                port = url.IsDefaultPort || url.Port < 0 ? DefaultGatewayPort : url.Port;
            }
            else
            {
                var portSeparator = address.LastIndexOf(':');
                var bracketEnd = address.LastIndexOf(']');
                var hasPort = portSeparator > bracketEnd && (bracketEnd >= 0 || address.IndexOf(':') == portSeparator);
                host = (hasPort ? address.Substring(0, portSeparator) : address).Trim('[', ']');
                if (hasPort)
                {
                    port = int.Parse(address.Substring(portSeparator + 1), NumberStyles.None, CultureInfo.InvariantCulture);
                }
            }

            return new VpnGateway
            {
                Id = gateway.Id,
                Hostname = host,
                Port = port,
                Protocol = gateway.Protocol,
                Weight = gateway.Weight
            };
        }
    }
}
