using System;
using System.Linq;
using System.Net.NetworkInformation;
using Shared.Base.Types;

namespace Shared.Client.DeviceClaims
{
    /// <summary>
    /// Reads device facts that .NET offers on every platform.
    /// </summary>
    public static class DeviceClaimCollector
    {
        /// <summary>
        /// The MAC addresses of the network interfaces that have one, as upper-case hex pairs
        /// joined by '-', e.g. "00-1A-2B-3C-4D-5E".
        /// </summary>
        public static ComparableList GetMacAddresses()
        {
            return new ComparableList(NetworkInterface.GetAllNetworkInterfaces()
                .Select(networkInterface => networkInterface.GetPhysicalAddress().GetAddressBytes())
                .Where(bytes => bytes.Length > 0)
                .Select(bytes => BitConverter.ToString(bytes))
                .Distinct()
                .ToList());
        }
    }
}
