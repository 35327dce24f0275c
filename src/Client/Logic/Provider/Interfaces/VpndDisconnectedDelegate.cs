namespace Shared.Client.Logic.Provider.Interfaces
{
    /// <summary>
    /// The tunnel of the named site went down.
    /// </summary>
    public delegate void VpndDisconnectedDelegate(string siteName);
}
