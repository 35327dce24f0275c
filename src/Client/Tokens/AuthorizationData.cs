using System.Collections.Generic;
using Shared.Client.App.Connection;
using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Tokens
{
    /// <summary>
    /// A parsed authorization response: one entitlement token per site plus the device-wide
    /// rules and notices, and each site's entitlements as the interfaces show them.
    /// </summary>
    public class AuthorizationData
    {
        public AuthorizationData(List<EntitlementToken> tokens, List<RingfenceRuleContract> ringfenceRules, bool tamperProofing,
            string clientUpdateUrl, string messageOfTheDay, List<LiveEntitlementsInfo> uiInfos = null)
        {
            Tokens = tokens;
            RingfenceRules = ringfenceRules;
            TamperProofing = tamperProofing;
            ClientUpdateUrl = clientUpdateUrl;
            MessageOfTheDay = messageOfTheDay;
            UiInfos = uiInfos ?? new List<LiveEntitlementsInfo>();
        }

        public List<EntitlementToken> Tokens { get; }

        public List<RingfenceRuleContract> RingfenceRules { get; }

        public bool TamperProofing { get; }

        public string ClientUpdateUrl { get; }

        public string MessageOfTheDay { get; }

        /// <summary>
        /// One entry per site, in the order of Tokens; never null.
        /// </summary>
        public List<LiveEntitlementsInfo> UiInfos { get; }
    }
}
