/*
 * Data contracts for the getAppStatus reply: a state name, entitlement tokens as a string array, a
 * claims token as a single string, and a completion flag. Each ToString joins its members into one
 * readable line.
 */
using System;
using System.Runtime.Serialization;
using Shared.Extensions;

namespace Shared.Client.App.Connection.LiveApps.Legacy.Contracts
{
    [DataContract]
    public class EntitlementTokensContract
    {
        [DataMember(Name = "tokens")]
        public String[] Tokens { get; set; }

        public override string ToString()
        {
            return $"Tokens: {Tokens.ToArrayString()}";
        }
    }

    [DataContract]
    public class ClaimsTokenContract
    {
        /// <summary>
        /// This contract shares the member name tokens with EntitlementTokensContract, but here it
        /// holds one string rather than an array.
        /// </summary>
        [DataMember(Name = "tokens")]
        public String Tokens { get; set; }

        public override string ToString()
        {
            return $"Tokens: {Tokens}";
        }
    }

    [DataContract]
    public class LiveAppStatusContract
    {
        [DataMember(Name = "stateName")]
        public string StateName { get; set; }

        [DataMember(Name = "entitlementTokens")]
        public EntitlementTokensContract EntitlementTokens { get; set; }

        [DataMember(Name = "claimsToken")]
        public ClaimsTokenContract ClaimsToken { get; set; }

        [DataMember(Name = "isComplete")]
        public bool IsComplete { get; set; } = false;

        public override string ToString()
        {
            // Nested contracts are formatted through their own ToString, and a null one leaves an
            // empty slot in the string.
            return $"StateName: {StateName}, EntitlementTokens: {EntitlementTokens}, ClaimsToken: {ClaimsToken}, IsComplete: {IsComplete}";
        }
    }
}
