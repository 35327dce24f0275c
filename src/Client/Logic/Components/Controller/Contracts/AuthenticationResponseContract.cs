/*
 * Maps the controller's answer to authentication: a claims token, on-demand claim commands, device
 * script checksums, DNS servers and search domains, FIPS and local-DNS-blocking flags, an
 * inactivity timeout and an optional password warning. Each property takes its value from the key
 * named in its DataMember attribute.
 */
using Shared.Extensions;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class AuthenticationResponseContract
    {
        [DataMember(Name = "claimsToken")]
        public string ClaimsToken { get; set; }

        [DataMember(Name = "onDemandClaims")]
        public List<OnDemandClaimContract> OnDemandClaims { get; set; }

        [DataMember(Name = "customScriptChecksums")]
        public List<DeviceScriptChecksumContract> DeviceScriptChecksums { get; set; }

        [DataMember(Name = "onBoardingCookie")]
        public string OnBoardingCookie { get; set; }

        /// <summary>
        /// The setter is private, so code outside this class can read this list or change its
        /// entries but cannot replace the list itself; the same holds for DnsSearchDomains.
        /// </summary>
        [DataMember(Name = "dnsServers")]
        public List<string> DnsServers { get; private set; }

        [DataMember(Name = "dnsSearchDomains")]
        public List<string> DnsSearchDomains { get; private set; }

        [DataMember(Name = "fipsEnabled")]
        public bool FipsEnabled { get; set; }

        [DataMember(Name = "blockLocalDnsRequests")]
        public bool BlockLocalDnsRequests { get; set; }

        [DataMember(Name = "inactivityTimeoutMinutes")]
        public int InactivityTimeoutMinutes { get; set; }

        [DataMember(Name = "passwordWarning")]
        public PasswordWarningContract PasswordWarning { get; set; }

        /// <summary>
        /// Builds a log line from most fields. OnBoardingCookie, BlockLocalDnsRequests and
        /// PasswordWarning are left out, and each list goes through the ToArrayString extension.
        /// </summary>
        public override string ToString()
        {
            return $"ClaimsToken: {ClaimsToken}, OnDemandClaims: {OnDemandClaims.ToArrayString()}, DeviceScriptChecksums: {DeviceScriptChecksums.ToArrayString()}, " +
                   $"DnsServers: {DnsServers.ToArrayString()}, DnsSearchDomains: {DnsSearchDomains.ToArrayString()}, FipsEnabled : {FipsEnabled.ToString()}" +
                   $"InactivityTimeout: {InactivityTimeoutMinutes}";
        }
    }
}
