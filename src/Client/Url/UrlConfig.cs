using System.Runtime.Serialization;
using Shared.Client.Spa;

namespace Shared.Client.Url
{
    /// <summary>
    /// The settings a controller URL can carry after its host (see UrlFormatter): the controller's
    /// SPA identity, the SHA-256 fingerprint of its CA (hex, as TrustCertificateLoginHandler gives
    /// it) and the identity provider to sign in with. Any of them may be missing.
    /// </summary>
    [DataContract]
    public class UrlConfig
    {
        [DataMember(Name = "spa")]
        public SpaConfig Spa { get; set; }

        [DataMember(Name = "caFingerprint")]
        public string CaFingerprint { get; set; }

        [DataMember(Name = "identityProvider")]
        public string IdentityProviderName { get; set; }
    }
}
