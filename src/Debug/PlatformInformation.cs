using System.Runtime.InteropServices;

namespace Shared.Debug
{
    /// <summary>
    /// Describes the platform the process runs on.
    /// </summary>
    public static class PlatformInformation
    {
        public static OperatingSystem DetectOs()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return OperatingSystem.Windows;
            }

            // Any platform that is neither Windows nor macOS, FreeBSD included, is reported as
            // Linux.
            return RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? OperatingSystem.Mac : OperatingSystem.Linux;
        }

        public static string PrintOs()
        {
            return RuntimeInformation.OSDescription;
        }

        public static string PrintArchitectureType()
        {
            return RuntimeInformation.OSArchitecture.ToString();
        }
    }
}
