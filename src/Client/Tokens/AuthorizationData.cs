using System.Collections.Generic;
using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Tokens
{
    /// <summary>
    /// A parsed authorization response: one entitlement token per site plus the device-wide
    /// rules and notices.
    /// </summary>
    public class AuthorizationData
    {
        public AuthorizationData(List<EntitlementToken> tokens, List<RingfenceRuleContract> ringfenceRules, bool tamperProofing,
            string clientUpdateUrl, string messageOfTheDay)
        {
            Tokens = tokens;
            RingfenceRules = ringfenceRules;
            TamperProofing = tamperProofing;
            ClientUpdateUrl = clientUpdateUrl;
            MessageOfTheDay = messageOfTheDay;
        }

        public List<EntitlementToken> Tokens { get; }

        public List<RingfenceRuleContract> RingfenceRules { get; }

        public bool TamperProofing { get; }

        public string ClientUpdateUrl { get; }

        public string MessageOfTheDay { get; }
    }
}
