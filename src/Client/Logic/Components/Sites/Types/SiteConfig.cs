using System.Collections.Generic;
using System.Linq;
using Shared.Client.Logic.Provider.Contracts;

namespace Shared.Client.Logic.Components.Sites.Types
{
    /// <summary>
    /// Everything the tunnel needs to reach the signed-in user's sites: the sites, the
    /// certificates, DNS, ringfence rules and the controllers to leave alone. It is only built
    /// here; whether a setting takes effect is up to the tunnel it is deployed to.
    /// </summary>
    public class SiteConfig
    {
        public SiteConfig(List<Site> sites)
        {
            Sites = sites;
        }

        public List<Site> Sites { get; }

        /// <summary>
        /// The controller's CA, which the gateways' certificates chain to.
        /// </summary>
        public string CaCert { get; set; }

        /// <summary>
        /// Base64 PKCS#12 of the client certificate and its key.
        /// </summary>
        public string ClientCertificateP12 { get; set; }

        public List<string> DnsServers { get; set; }

        public List<string> DnsSearchDomains { get; set; }

        public bool BlockLocalDnsRequests { get; set; }

        public List<RingfenceContract> RingfenceRules { get; set; }

        public bool VerifyFirewall { get; set; }

        public bool VerifyRoutes { get; set; }

        /// <summary>
        /// "host:port" of each controller, an IPv6 host in brackets.
        /// </summary>
        public List<string> Controllers { get; set; }

        /// <summary>
        /// Leaves the certificates out.
        /// </summary>
        public override string ToString()
        {
            return $"Sites: [{string.Join(" | ", Sites.Select(site => site.ToString()))}], " +
                   $"CaCert: {(CaCert == null ? "none" : "*")}, ClientCertificate: {(ClientCertificateP12 == null ? "none" : "*")}, " +
                   $"DnsServers: [{JoinOrNone(DnsServers)}], DnsSearchDomains: [{JoinOrNone(DnsSearchDomains)}], " +
                   $"BlockLocalDnsRequests: {BlockLocalDnsRequests}, RingfenceRules: {RingfenceRules?.Count ?? 0}, " +
                   $"VerifyFirewall: {VerifyFirewall}, VerifyRoutes: {VerifyRoutes}, Controllers: [{JoinOrNone(Controllers)}]";
        }

        private static string JoinOrNone(List<string> items)
        {
            return items == null ? "" : string.Join(", ", items);
        }
    }
}
