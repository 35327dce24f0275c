using System.Collections.Generic;
using Shared.Utility.Json;

namespace Shared.Client.Logic.Components.Controller.Types
{
    /// <summary>
    /// Struct, yet the lists are shared references, so copies see the same list contents.
    /// </summary>
    public struct DnsSettings
    {
        public List<string> DnsServers { get; private set; }
        public List<string> DnsSearchDomains { get; private set; }

        public bool BlockLocalDnsRequests { get; private set; }

        /// <summary>
        /// Stores the lists as given; null is kept.
        /// </summary>
        public DnsSettings(List<string> servers, List<string> searchDomains, bool blockLocalDnsRequests)
        {
            DnsServers = servers;
            DnsSearchDomains = searchDomains;
            BlockLocalDnsRequests = blockLocalDnsRequests;
        }
    }
}
