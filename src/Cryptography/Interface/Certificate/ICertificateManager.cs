namespace Shared.Cryptography.Interface.Certificate
{
    /// <summary>
    /// Stores certificates and PKCS#12 bundles under an alias.
    /// </summary>
    public interface ICertificateManager
    {
        byte[] GetCertificate(string alias);
        byte[] GetP12(string alias, string encryptPassword);
        void StoreCertificate(string alias, byte[] certificate);
        void StoreP12(string alias, byte[] p12, string decryptPassword);
        void RemoveCertificate(string alias);
        void Wipe();
    }
}
