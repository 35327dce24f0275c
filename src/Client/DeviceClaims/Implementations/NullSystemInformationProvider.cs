/*
 * Supplies system information that mostly does not depend on the machine. The OS name, version and
 * architecture come from the running platform, and the MAC addresses come from
 * DeviceClaimCollector on each read. The device id is a GUID generated once per process. The other
 * answers are constants: not admin, client version "1.0", locale "en_us", firewall off, idle time
 * zero, and one fixed custom entry.
 */
using System;
using System.Collections.Generic;
using Shared.Base.Types;
using Shared.Base.Types.Name;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Debug;

namespace Shared.Client.DeviceClaims.Implementations
{
    public class NullSystemInformationProvider : ISystemInformationProvider
    {
        /// <summary>
        /// Set once when the class is first used, so the id changes with every new process.
        /// </summary>
        private static readonly string ProcessDeviceId = Guid.NewGuid().ToString();

        public Os OsInformation
        {
            get
            {
                var os = PlatformInformation.PrintOs();
                var version = Environment.OSVersion.Version.ToString();
                var arch = PlatformInformation.PrintArchitectureType();
                // Reading DeviceInfo here builds a fresh object each time.
                return new Os(os, version, "x", "desktop", arch, DeviceInfo.MachineName, null);
            }
        }

        public DeviceInfo DeviceInfo
        {
            get
            {
                // One random id for the process, so an on-boarding cookie stored under it is found again.
                return new DeviceInfo
                {
                    DeviceId = ProcessDeviceId,
                    Platform = "all"
                };
            }
        }

        public bool IsAdmin()
        {
            return false;
        }

        public string GetClientVersion()
        {
            return "1.0";
        }

        public string GetLocale()
        {
            return "en_us";
        }

        /// <summary>
        /// A new dictionary holding the single fixed entry is built on each call.
        /// </summary>
        public ComparableDictionary GetCustomSystemInformation()
        {
            return new ComparableDictionary(new Dictionary<string, object>
            {
                {"custom", "custom1"}
            });
        }

        public bool IsFirewallEnabled()
        {
            return false;
        }

        /// <summary>
        /// Recomputed on every read rather than cached.
        /// </summary>
        public ComparableList MacAddresses => DeviceClaimCollector.GetMacAddresses();

        public int SystemIdleTime => 0;
    }
}
