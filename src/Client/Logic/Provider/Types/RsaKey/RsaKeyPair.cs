namespace Shared.Client.Logic.Provider.Types.RsaKey
{
    /// <summary>
    /// An RSA key pair as the TLS library gives it, each key as PEM text.
    /// </summary>
    public class RsaKeyPair
    {
        public RsaKeyPair(string publicKey, string privateKey)
        {
            PublicKey = publicKey;
            PrivateKey = privateKey;
        }

        public string PublicKey { get; }
        public string PrivateKey { get; }
    }
}
