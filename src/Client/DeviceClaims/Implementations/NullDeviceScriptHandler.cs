/*
 * Script handler that does no script work. CheckScripts reports no scripts as needed and none as
 * already present. SaveScripts completes at once without awaiting the download task.
 * RunDeviceScript returns empty output without starting anything.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.DeviceClaims.Implementations
{
    public class NullDeviceScriptHandler : IDeviceScriptHandler
    {
        public Dictionary<string, string> CheckScripts(List<DeviceScriptChecksumContract> scriptChecksums,
            out Dictionary<string, string> scriptsAlreadyExist)
        {
            scriptsAlreadyExist = new Dictionary<string, string>();
            return new Dictionary<string, string>();
        }

        public Task SaveScripts(Task<List<DeviceScriptFileContract>> downloadTask)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// The download task, the arguments and the timeout are all ignored.
        /// </summary>
        public Task<string> RunDeviceScript(Task<string> scriptDownloadTask, string args, int timeout)
        {
            return Task.FromResult("");
        }
    }
}
