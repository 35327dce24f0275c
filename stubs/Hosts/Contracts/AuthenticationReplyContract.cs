// Stand-in hosts (not the product's servers): the answer to the authentication calls.
using System.Collections.Generic;
using System.Runtime.Serialization;
using Shared.Client.Logic.Components.Controller.Contracts;

namespace StandIn.Hosts.Contracts
{
    /// <summary>
    /// A claims token with empty lists where the client reads lists, and the on-boarding cookie
    /// when one is handed out; the members left out (FIPS, inactivity limit, password warning) read
    /// as their defaults.
    /// </summary>
    [DataContract]
    internal class AuthenticationReplyContract
    {
        [DataMember(Name = "claimsToken")]
        public string ClaimsToken { get; set; }

        [DataMember(Name = "onDemandClaims")]
        public List<OnDemandClaimContract> OnDemandClaims { get; set; } = new List<OnDemandClaimContract>();

        [DataMember(Name = "customScriptChecksums")]
        public List<DeviceScriptChecksumContract> DeviceScriptChecksums { get; set; } = new List<DeviceScriptChecksumContract>();

        [DataMember(Name = "dnsServers")]
        public List<string> DnsServers { get; set; } = new List<string>();

        [DataMember(Name = "dnsSearchDomains")]
        public List<string> DnsSearchDomains { get; set; } = new List<string>();

        [DataMember(Name = "onBoardingCookie", EmitDefaultValue = false)]
        public string OnBoardingCookie { get; set; }
    }
}
