namespace Shared.Client.Logic.Provider.Interfaces
{
    /// <summary>
    /// The controller's CA certificate was set, possibly to null or to the same value.
    /// </summary>
    public delegate void CaCertificateInfoUpdated();
}
