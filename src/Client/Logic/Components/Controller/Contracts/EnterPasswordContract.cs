/*
 * Request body carrying a password, a SAML response or signed data, together with a claim suffix
 * and a provider id.
 */
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class EnterPasswordContract
    {
        /// <summary>
        /// With EmitDefaultValue false, a null value leaves its key out of the output; ClaimSuffix
        /// lacks this setting and is written even when null.
        /// </summary>
        [DataMember(Name = "samlResponse", EmitDefaultValue = false)]
        public string SamlResponse { get; set; }

        [DataMember(Name = "password", EmitDefaultValue = false)]
        public string Password { get; set; }

        [DataMember(Name = "signedData", EmitDefaultValue = false)]
        public SignedData SignedData { get; set; }

        [DataMember(Name = "claimSuffix")]
        public string ClaimSuffix { get; set; }

        [DataMember(Name = "providerId", EmitDefaultValue = false)]
        public string ProviderId { get; set; }

        public override string ToString()
        {
            // Shows only ClaimSuffix and ProviderId, keeping the password and SAML response out of
            // logs.
            return $"ClaimSuffix: {ClaimSuffix}, ProviderId: {ProviderId}";
        }
    }
}
