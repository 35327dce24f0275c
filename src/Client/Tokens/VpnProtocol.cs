namespace Shared.Client.Tokens
{
    /// <summary>
    /// The tunnel protocol of a site; its lower-case name is what the tunnel configuration
    /// carries.
    /// </summary>
    public enum VpnProtocol
    {
        Tls,
        Dtls
    }
}
