/*
 * Request body that ParseConfigureParams reads. Each DataMember name sets the key used on the
 * wire, and any member left null or empty is treated as not supplied.
 */
using System.Runtime.Serialization;

namespace Shared.Service.Configurator.Contracts
{
    [DataContract]
    public class ConfigurationContract
    {
        [DataMember(Name = "username")]
        public string Username { get; set; }

        [DataMember(Name = "password")]
        public string Password { get; set; }

        [DataMember(Name = "controllerurl")]
        public string ControllerUrl { get; set; }

        [DataMember(Name = "identityProvider")]
        public string IdentityProvider { get; set; }

        [DataMember(Name = "trustedCertificatePath")]
        public string TrustedCertificatePath { get; set; }

        /// <summary>
        /// Despite the property name, the file path travels under the key
        /// "authenticationCertificateName". Callers must send the path under that key.
        /// </summary>
        [DataMember(Name = "authenticationCertificateName")]
        public string AuthenticationCertificatePath { get; set; }

        [DataMember(Name = "authenticationCertificatePassword")]
        public string AuthenticationCertificatePassword { get; set; }
    }
}
