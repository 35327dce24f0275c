/*
 * Value type holding DNS servers, search domains and whether local DNS requests are blocked, with
 * value equality so that two settings can be compared.
 */
using System.Collections.Generic;
using System.Linq;
using Shared.Utility.Json;

namespace Shared.Client.Logic.Components.Controller.Types
{
    public struct DnsSettings
    {
        public List<string> DnsServers { get; private set; }
        public List<string> DnsSearchDomains { get; private set; }

        public bool BlockLocalDnsRequests { get; private set; }

        public DnsSettings(List<string> servers, List<string> searchDomains, bool blockLocalDnsRequests)
        {
            DnsServers = servers;
            DnsSearchDomains = searchDomains;
            BlockLocalDnsRequests = blockLocalDnsRequests;
        }

        /// <summary>
        /// Equal when the lists hold the same entries in the same order, so that a repeated answer
        /// counts as no change.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Checks the type first, then the flag, then both lists; a different flag decides the
            // result without reading the lists.
            return obj is DnsSettings other && BlockLocalDnsRequests == other.BlockLocalDnsRequests &&
                   SameEntries(DnsServers, other.DnsServers) && SameEntries(DnsSearchDomains, other.DnsSearchDomains);
        }

        public override int GetHashCode()
        {
            // Uses only the flag, which equal values always share; as a result, every value with
            // the same flag has the same hash.
            return BlockLocalDnsRequests.GetHashCode();
        }

        private static bool SameEntries(List<string> first, List<string> second)
        {
            // Null matches only null. For example, [a, b] against [a, b] is equal but [a, b]
            // against [b, a] is not, and two default structs, whose lists are both null, are
            // equal.
            return first == null ? second == null : second != null && first.SequenceEqual(second);
        }
    }
}
