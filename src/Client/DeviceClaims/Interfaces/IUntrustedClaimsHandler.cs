using System;
using System.Collections.Generic;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Provider.Interfaces;

namespace Shared.Client.DeviceClaims.Interfaces
{
    /// <summary>
    /// Collects the device claims the controller asks for and turns them into the untrusted
    /// claims token.
    /// </summary>
    public interface IUntrustedClaimsHandler : IUntrustedClaimsTokenConsumer
    {
        /// <summary>
        /// Collects the asked claims and runs the device scripts; scripts whose checksums differ
        /// from the local copies are fetched through downloadScripts first.
        /// </summary>
        void RunDeviceClaimsUpdate(List<OnDemandClaimContract> onDemandClaims, List<DeviceScriptChecksumContract> deviceScriptChecksums,
            Func<IEnumerable<string>, List<DeviceScriptFileContract>> downloadScripts);

        /// <summary>
        /// Collects the claims again, e.g. after the device's address changed.
        /// </summary>
        void StartScheduledDeviceClaimUpdate();

        /// <summary>
        /// Forgets the collected claims of the session.
        /// </summary>
        void CleanUp();
    }
}
