namespace Shared.Client.Logic.Provider.Interfaces
{
    /// <summary>
    /// The tunnel of the named site came up.
    /// </summary>
    public delegate void VpndConnectedDelegate(string siteName);
}
