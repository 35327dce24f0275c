using System.Collections.Generic;
using System.Threading.Tasks;
using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.DeviceClaims.Interfaces
{
    /// <summary>
    /// Keeps the controller's device scripts on the device and runs them.
    /// </summary>
    public interface IDeviceScriptHandler
    {
        /// <summary>
        /// Returns the scripts to download (name to file name); scriptsAlreadyExist gets the ones
        /// whose local copy matches its checksum.
        /// </summary>
        Dictionary<string, string> CheckScripts(List<DeviceScriptChecksumContract> scriptChecksums,
            out Dictionary<string, string> scriptsAlreadyExist);

        Task SaveScripts(Task<List<DeviceScriptFileContract>> downloadTask);

        /// <summary>
        /// Runs the script once its download is done and returns its output.
        /// </summary>
        Task<string> RunDeviceScript(Task<string> scriptDownloadTask, string args, int timeout);
    }
}
