using System;
using Shared.Base.Types;

namespace Shared.Client.DeviceClaims.Interfaces
{
    /// <summary>
    /// Answers the claims the controller asks about on demand: files, processes, services and
    /// registry entries of the device.
    /// </summary>
    public interface IOnDemandClaimProvider
    {
        /// <summary>
        /// -1 for a missing file.
        /// </summary>
        long FileSize(string filePath);

        bool FileExists(string filePath);

        DateTime FileCreated(string filePath);

        DateTime FileUpdated(string filePath);

        string FileVersion(string filePath);

        /// <summary>
        /// Lower-case hex, or null for a missing file.
        /// </summary>
        string FileSHA512(string filePath);

        bool ProcessRunning(string processName);

        ComparableList ProcessList();

        bool ServiceRunning(string serviceName);

        ComparableList ServiceList();

        bool RegExists(string path);

        string RegQuery(string path);
    }
}
