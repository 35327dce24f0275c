namespace Shared.Client.Logic.Components.Controller
{
    /// <summary>
    /// The controller switched FIPS mode on or off.
    /// </summary>
    public delegate void FipsEnabledConfigUpdated(bool fipsEnabled);
}
