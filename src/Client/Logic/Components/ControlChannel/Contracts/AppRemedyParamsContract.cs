using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.ControlChannel.Contracts
{
    [DataContract]
    public class AppRemedyParamsContract
    {
        [DataMember(Name = "message")]
        public string Message { get; set; }

        [DataMember(Name = "providerId")]
        public string ProviderId { get; set; }

        /// <summary>
        /// The JSON key is singular "claimSuffix" while the property is plural; renaming the
        /// property is safe, changing Name breaks the mapping.
        /// </summary>
        [DataMember(Name = "claimSuffix")]
        public string ClaimsSuffix { get; set; }

        [DataMember(Name = "actionIdentifier")]
        public string ActionIdentifier { get; set; }
    }
}
