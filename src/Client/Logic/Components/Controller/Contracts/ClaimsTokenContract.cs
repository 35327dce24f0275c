/*
 * Maps a claims token: its id, a distinguished name, its expiry as a string and a dictionary of
 * plain claims.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class ClaimsTokenContract
    {
        [DataMember(Name = "tokenId")]
        public string TokenId { get; set; }

        [DataMember(Name = "distinguishedName")]
        public string DistinguishedName { get; set; }

        [DataMember(Name = "expires")]
        public string Expires { get; set; }

        /// <summary>
        /// Values are typed object, so each claim keeps whatever type the deserializer gives it.
        /// </summary>
        [DataMember(Name = "plainClaims")]
        public Dictionary<string, object> PlainClaims { get; set; }

        public override string ToString()
        {
            // PlainClaims is interpolated directly, so the output shows the dictionary's type name
            // rather than its entries.
            return
                $"TokenId: {TokenId}, DistinguishedName: {DistinguishedName}, Expires: {Expires}, PlainClaims: {PlainClaims}";
        }
    }
}
