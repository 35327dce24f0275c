using Shared.Base.Types;
using Shared.Base.Types.Name;

namespace Shared.Client.DeviceClaims.Interfaces
{
    /// <summary>
    /// What the platform tells about the device, for the device claims and the idle sign-out.
    /// It cannot read anything a platform does not offer; such values stay at a placeholder.
    /// </summary>
    public interface ISystemInformationProvider
    {
        Os OsInformation { get; }

        DeviceInfo DeviceInfo { get; }

        bool IsAdmin();

        string GetClientVersion();

        string GetLocale();

        ComparableDictionary GetCustomSystemInformation();

        bool IsFirewallEnabled();

        ComparableList MacAddresses { get; }

        /// <summary>
        /// Seconds since the last user input.
        /// </summary>
        int SystemIdleTime { get; }
    }
}
