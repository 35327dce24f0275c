namespace Shared.Vpn
{
    /// <summary>
    /// The state of one site's tunnel as the proxy tunnel reports it.
    /// </summary>
    public enum TunSiteStatus
    {
        /// <summary>The connect failed or the tunnel closed.</summary>
        Down,
        /// <summary>The TLS tunnel is open; the gateway has not sent READY yet.</summary>
        Connected,
        /// <summary>The gateway sent READY.</summary>
        Up
    }
}
