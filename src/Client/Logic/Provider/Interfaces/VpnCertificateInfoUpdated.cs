namespace Shared.Client.Logic.Provider.Interfaces
{
    /// <summary>
    /// The client (VPN) certificate was set, possibly to null or to the same value.
    /// </summary>
    public delegate void VpnCertificateInfoUpdated();
}
