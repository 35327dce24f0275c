namespace Shared.Client.Logic.Components.Login.Handler
{
    /// <summary>
    /// What TrustCertificateLoginHandler.RetrieveCertificateInfo reads from a certificate.
    /// </summary>
    public enum CertificateInfoType
    {
        FingerprintSha256
    }
}
