namespace Shared.Client.Logic.Components.Sites.Types
{
    /// <summary>
    /// The error numbers a site status may carry; 0 means no error. The numbers are this client's
    /// own: SiteConfigToDeploy maps the tunnel's connect errors onto them.
    /// </summary>
    public enum TunDriverError
    {
        IpChanged = 1,
        IntegrityCheckFailed = 2,
        CertificateExpired = 3,
        /// <summary>The client certificate could not be used or was refused.</summary>
        BadCertificate = 4,
        CertificateRevoked = 5,
        /// <summary>The gateway's certificate does not chain to the CA the client holds.</summary>
        InvalidCertificate = 6
    }
}
