using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Shared.Base.Types;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Tokens;
using Shared.Debug;

namespace Shared.Client.DeviceClaims
{
    /// <summary>
    /// Collects the device claims: the system's facts, and the on-demand claims the controller
    /// named at the last sign-in, each answered by the claim provider method its command names
    /// (e.g. "FileExists") with the claim's first parameter. Device scripts whose checksums
    /// differ are downloaded and saved; running them is left to the script handler. The token
    /// changes, and its event fires, only when the claims differ from the last ones.
    /// </summary>
    public class UntrustedClaimsHandler : IUntrustedClaimsHandler
    {
        private readonly object _lock = new object();
        private readonly ISystemInformationProvider _systemInformationProvider;
        private readonly IOnDemandClaimProvider _onDemandClaimProvider;
        private readonly IDeviceScriptHandler _deviceScriptHandler;
        private List<OnDemandClaimContract> _onDemandClaims = new List<OnDemandClaimContract>();
        private ComparableDictionary _claims;

        public UntrustedClaimsHandler(ISystemInformationProvider systemInformationProvider, IOnDemandClaimProvider onDemandClaimProvider,
            IDeviceScriptHandler deviceScriptHandler)
        {
            _systemInformationProvider = systemInformationProvider;
            _onDemandClaimProvider = onDemandClaimProvider;
            _deviceScriptHandler = deviceScriptHandler;
        }

        public event Action<UntrustedClaimsToken> OnUntrustedClaimsTokenUpdated;

        public UntrustedClaimsToken UntrustedClaimsToken { get; private set; }

        public void RunDeviceClaimsUpdate(List<OnDemandClaimContract> onDemandClaims, List<DeviceScriptChecksumContract> deviceScriptChecksums,
            Func<IEnumerable<string>, List<DeviceScriptFileContract>> downloadScripts)
        {
            // A null checksum list is treated as empty, and the out value is discarded.
            var scriptsToDownload = _deviceScriptHandler.CheckScripts(deviceScriptChecksums ?? new List<DeviceScriptChecksumContract>(), out _);
            if (scriptsToDownload.Count > 0)
            {
                Log.Info($"Downloading {scriptsToDownload.Count} device script(s).");
                // The download runs synchronously and is wrapped in a completed task for
                // SaveScripts. The wait means the scripts are saved before the claims are
                // collected below.
                _deviceScriptHandler.SaveScripts(Task.FromResult(downloadScripts(scriptsToDownload.Keys))).Wait();
            }

            lock (_lock)
            {
                // Replaced under the lock because a scheduled update may be collecting from this
                // list at the same time. Null means no on-demand claims.
                _onDemandClaims = onDemandClaims ?? new List<OnDemandClaimContract>();
            }

            // The claims are collected at once, so the new on-demand list takes effect without
            // waiting for the schedule.
            StartScheduledDeviceClaimUpdate();
        }

        public void StartScheduledDeviceClaimUpdate()
        {
            UntrustedClaimsToken updated = null;
            lock (_lock)
            {
                var claims = Collect();
                // _claims is null at first and again after CleanUp. The token is rebuilt only when
                // the whole claim set differs.
                if (!claims.Equals(_claims))
                {
                    _claims = claims;
                    UntrustedClaimsToken = new UntrustedClaimsToken(claims);
                    updated = UntrustedClaimsToken;
                }
            }

            if (updated != null)
            {
                Log.Info("Device claims changed.");
                // The event fires outside the lock, so a handler that blocks does not hold up
                // other updates.
                OnUntrustedClaimsTokenUpdated?.Invoke(updated);
            }
        }

        public void CleanUp()
        {
            lock (_lock)
            {
                _onDemandClaims = new List<OnDemandClaimContract>();
                // With _claims cleared, the next collection is compared against null rather than
                // against the previous session's claims.
                _claims = null;
                UntrustedClaimsToken = null;
            }
        }

        private ComparableDictionary Collect()
        {
            var os = _systemInformationProvider.OsInformation;
            var claims = new ComparableDictionary(new Dictionary<string, object>
            {
                { "os", os.Name },
                { "osVersion", os.Version },
                { "osDistribution", os.Distribution },
                { "osKind", os.Kind },
                { "osDetails", os.Details },
                { "architecture", os.Architecture },
                { "hostname", os.MachineName },
                { "isAdmin", _systemInformationProvider.IsAdmin() },
                { "clientVersion", _systemInformationProvider.GetClientVersion() },
                { "locale", _systemInformationProvider.GetLocale() },
                { "custom", _systemInformationProvider.GetCustomSystemInformation() },
                { "firewallEnabled", _systemInformationProvider.IsFirewallEnabled() },
                { "macAddresses", _systemInformationProvider.MacAddresses }
            });

            foreach (var claim in _onDemandClaims)
            {
                // An on-demand claim named like a system claim replaces it, and a later duplicate
                // name replaces an earlier one.
                claims[claim.ClaimName] = Evaluate(claim);
            }

            return claims;
        }

        private object Evaluate(OnDemandClaimContract claim)
        {
            // Only the first parameter value is used. A claim without parameters passes null.
            var argument = claim.Parameters?.Values.FirstOrDefault();
            try
            {
                switch (claim.Command)
                {
                    case "FileSize": return _onDemandClaimProvider.FileSize(argument);
                    case "FileExists": return _onDemandClaimProvider.FileExists(argument);
                    case "FileCreated": return _onDemandClaimProvider.FileCreated(argument);
                    case "FileUpdated": return _onDemandClaimProvider.FileUpdated(argument);
                    case "FileVersion": return _onDemandClaimProvider.FileVersion(argument);
                    case "FileSHA512": return _onDemandClaimProvider.FileSHA512(argument);
                    case "ProcessRunning": return _onDemandClaimProvider.ProcessRunning(argument);
                    case "ProcessList": return _onDemandClaimProvider.ProcessList();
                    case "ServiceRunning": return _onDemandClaimProvider.ServiceRunning(argument);
                    case "ServiceList": return _onDemandClaimProvider.ServiceList();
                    case "RegExists": return _onDemandClaimProvider.RegExists(argument);
                    case "RegQuery": return _onDemandClaimProvider.RegQuery(argument);
                }
            }
            catch (Exception e) when (e is ArgumentException || e is System.IO.IOException || e is UnauthorizedAccessException)
            {
                // A claim that cannot be read is sent as null instead of failing the whole
                // collection. Other exception types propagate.
                Log.Warn($"On-demand claim '{claim.ClaimName}' could not be read: {e.Message}");
                return null;
            }

            // An unknown command also yields null, so the claim is still sent under its name.
            Log.Warn($"Unknown on-demand claim command '{claim.Command}' for '{claim.ClaimName}'.");
            return null;
        }
    }
}
