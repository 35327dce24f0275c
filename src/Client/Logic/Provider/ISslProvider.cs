namespace Shared.Client.Logic.Provider
{
    using Types.RsaKey;

    /// <summary>
    /// Handle the creation of certificates and keys.
    /// </summary>
    public interface ISslProvider
    {
        /// <summary>
        /// Key pair generated locally; the private key stays on the client.
        /// </summary>
        RsaKeyPair GenerateKeyPair();
        /// <summary>
        /// Combines the signed certificate with the pair's private key.
        /// </summary>
        string CreateCertificate(RsaKeyPair rsaKeyPair, string signedClientCertificate);
    }
}
