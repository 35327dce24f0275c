using System.Runtime.Serialization;
using Shared.Utility.Json;

namespace Shared.Client.Tokens.Contracts
{
    /// <summary>
    /// The tokens sent to the controller (inside the bearer header) and to gateways (login and
    /// update-tokens); missing tokens are sent as null.
    /// </summary>
    [DataContract]
    public class AuthTokenContract
    {
        [DataMember(Name = "claimsToken")]
        public string ClaimsToken { get; set; }

        [DataMember(Name = "untrustedClaimsToken")]
        public string UntrustedClaimsToken { get; set; }

        [DataMember(Name = "entitlementToken")]
        public string EntitlementToken { get; set; }

        [DataMember(Name = "version")]
        public int Version { get; set; }

        public string ToJson()
        {
            return Serializer.ToJson(this);
        }
    }
}
