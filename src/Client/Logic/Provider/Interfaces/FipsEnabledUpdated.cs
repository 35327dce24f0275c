namespace Shared.Client.Logic.Provider.Interfaces
{
    /// <summary>
    /// The controller turned FIPS mode on.
    /// </summary>
    public delegate void FipsEnabledUpdated();
}
