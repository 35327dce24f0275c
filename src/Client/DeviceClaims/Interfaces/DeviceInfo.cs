using System;

namespace Shared.Client.DeviceClaims.Interfaces
{
    /// <summary>
    /// The device as the controller knows it: its id, its platform and the host name the OS
    /// reports.
    /// </summary>
    public class DeviceInfo
    {
        public string DeviceId { get; set; }

        public string Platform { get; set; }

        public string MachineName => Environment.MachineName;
    }
}
