namespace Shared.Client.Logic.Provider
{
    using Openssl;
    using Types.RsaKey;

    /// <summary>
    /// Manages the creation of certificates and keys.
    /// </summary>
    internal class OpenSslProvider : ISslProvider
    {
        /// <summary>
        /// Generate a new RSA Key pair.
        /// </summary>
        /// <returns>Key pair.</returns>
        public RsaKeyPair GenerateKeyPair()
        {
            // Format of returned string: <Private Key>,<Public Key>
            var newKey = OpenSslWrapper.shim_rsa_keygen(4096).Split(',');
            // The shim returns the private key first, so index 1 is the public key and index 0 the
            // private key for the constructor.
            return new RsaKeyPair(newKey[1], newKey[0]);
        }

        /// <summary>
        /// Create a certificate from the rsa key pair and the certificate obtained from the controller.
        /// </summary>
        /// <param name="rsaKeyPair">RSA key pair.</param>
        /// <param name="signedClientCertificate">Certificate as returned by the controller.</param>
        /// <returns>Base64 string of the client certificate in PKCS#12 format.</returns>
        public string CreateCertificate(RsaKeyPair rsaKeyPair, string signedClientCertificate)
        {
            // Only the private key is packaged; the public key is already contained in the signed
            // certificate.
            return OpenSslWrapper.shim_pkcs12_create(signedClientCertificate, rsaKeyPair.PrivateKey);
        }
    }
}
