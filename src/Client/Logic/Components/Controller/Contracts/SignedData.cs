using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    /// <summary>
    /// Data signed with a certificate, for a certificate sign-in: the certificate and the
    /// signature its key made over data the controller knows from the same request.
    /// </summary>
    [DataContract]
    public class SignedData
    {
        /// <summary>
        /// Base64 of the certificate's DER bytes.
        /// </summary>
        [DataMember(Name = "certificate")]
        public string Certificate { get; set; }

        /// <summary>
        /// Base64 of the RSA SHA-512 PKCS#1 signature.
        /// </summary>
        [DataMember(Name = "signature")]
        public string Signature { get; set; }
    }
}
