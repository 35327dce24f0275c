using Shared.Client.Tokens;

namespace Shared.Client.Logic.Components.Controller
{
    /// <summary>
    /// Has the controller sign a VPN client certificate for a public key; returns the certificate
    /// as PEM, or null when the controller sent none.
    /// </summary>
    public interface IVpnCertificateFetcher
    {
        string SignVpnCertificate(ClaimsToken claimsToken, string publicKey);
    }
}
