/*
 * Maps one on-demand claim: a command, a claim name and a string-to-string parameter map.
 */
using Shared.Extensions;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class OnDemandClaimContract
    {
        [DataMember(Name = "command")]
        public string Command { get; set; }

        [DataMember(Name = "claimName")]
        public string ClaimName { get; set; }

        [DataMember(Name = "parameters")]
        public IDictionary<string, string> Parameters { get; set; }

        public override string ToString()
        {
            // Parameters goes through the ToArrayString extension rather than straight
            // interpolation.
            return $"Command: {Command}, ClaimName: {ClaimName}, Parameters: {Parameters.ToArrayString()}";
        }
    }
}
