using System.Collections.Generic;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Components.Controller.Types
{
    /// <summary>
    /// A successful sign-in as the controller answered it, with the claims token parsed; the
    /// lists are kept as sent and may be null.
    /// </summary>
    public class AuthenticationResponse
    {
        /// <summary>
        /// Values are stored as given, without checks. UntrustedClaimsHandler treats a null claim
        /// or checksum list as empty.
        /// </summary>
        public AuthenticationResponse(ClaimsToken claimsToken, List<OnDemandClaimContract> onDemandClaims,
            List<DeviceScriptChecksumContract> deviceScriptChecksums, string onBoardingCookie, List<string> dnsServers,
            List<string> dnsSearchDomains, bool fipsEnabled, bool blockLocalDnsRequests, PasswordWarningContract passwordWarning,
            int inactivityTimeoutMinutes)
        {
            ClaimsToken = claimsToken;
            OnDemandClaims = onDemandClaims;
            DeviceScriptChecksums = deviceScriptChecksums;
            OnBoardingCookie = onBoardingCookie;
            DnsServers = dnsServers;
            DnsSearchDomains = dnsSearchDomains;
            FipsEnabled = fipsEnabled;
            BlockLocalDnsRequests = blockLocalDnsRequests;
            PasswordWarning = passwordWarning;
            InactivityTimeoutMinutes = inactivityTimeoutMinutes;
        }

        public ClaimsToken ClaimsToken { get; }

        public List<OnDemandClaimContract> OnDemandClaims { get; }

        public List<DeviceScriptChecksumContract> DeviceScriptChecksums { get; }

        public string OnBoardingCookie { get; }

        public List<string> DnsServers { get; }

        public List<string> DnsSearchDomains { get; }

        public bool FipsEnabled { get; }

        public bool BlockLocalDnsRequests { get; }

        public PasswordWarningContract PasswordWarning { get; }

        /// <summary>
        /// Whole minutes, stored unchecked; what zero or a negative value means is left to the
        /// reader.
        /// </summary>
        public int InactivityTimeoutMinutes { get; }
    }
}
