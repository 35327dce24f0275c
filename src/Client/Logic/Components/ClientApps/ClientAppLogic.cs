using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Client.App.Connection;
using Shared.Client.Logic.Components.ClientApps.Interaction;
using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Client.Logic.Components.ClientApps.Store;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Debug;

namespace Shared.Client.Logic.Components.ClientApps
{
    /// <summary>
    /// The apps of one signed-in session: takes the gateways' latest app list into the store and
    /// to the interfaces on each pass and launches an app an interface triggers, after its
    /// remedies. Triggers arrive on the interface's thread, passes on the business logic's; one
    /// lock keeps them apart.
    /// </summary>
    public class ClientAppLogic : IDisposable
    {
        private readonly object _lock = new object();
        private readonly IActionCenterProvider _actionCenter;
        private readonly ClientAppSource _clientAppSource;
        private readonly ClientAppStore _clientAppStore = new ClientAppStore();
        private readonly AppInteractionHandler _appInteractionHandler;
        private Dictionary<string, ClientApp> _storedApps;

        public ClientAppLogic(IActionCenterProvider actionCenter, ClientAppSource clientAppSource, IUserActionInteractionProvider userActionInteractionProvider, IAppLauncher appLauncher)
        {
            _actionCenter = actionCenter;
            _clientAppSource = clientAppSource;
            _appInteractionHandler = new AppInteractionHandler(_clientAppStore, userActionInteractionProvider, appLauncher);

            _actionCenter.OnAppTriggered += HandleAppTriggered;
            _actionCenter.OnAppCanceled += HandleAppCanceled;
        }

        /// <summary>
        /// An entitlement's app shortcut carries no field the client reads, so the apps come from
        /// the gateways only; the entitlements are only counted in the log.
        /// </summary>
        public void ParseEntitlementToken(List<LiveEntitlementsInfo> entitlements)
        {
            var shortcuts = entitlements?.SelectMany(info => info.Entitlements ?? new List<LiveEntitlementEntryContract>())
                .Count(entitlement => entitlement.AppShortcut != null) ?? 0;
            Log.Debug($"[ClientAppLogic: entitlements offer {shortcuts} app shortcuts]");
        }

        public void Process()
        {
            lock (_lock)
            {
                var apps = _clientAppSource.ClientApps;
                if (apps != null && apps != _storedApps)
                {
                    _clientAppStore.StoreApps(apps);
                    _actionCenter.Apps = apps;
                    _storedApps = apps;
                }

                _appInteractionHandler.SynchronizeInteractions();
            }
        }

        /// <summary>
        /// Throws a MissingIdException back to the interface for an app the gateways never sent.
        /// </summary>
        private void HandleAppTriggered(string appId)
        {
            lock (_lock)
            {
                _appInteractionHandler.HandleAppPressed(appId);
            }
        }

        private void HandleAppCanceled()
        {
            lock (_lock)
            {
                _appInteractionHandler.HandleAppCanceled();
            }
        }

        public void Dispose()
        {
            _actionCenter.OnAppTriggered -= HandleAppTriggered;
            _actionCenter.OnAppCanceled -= HandleAppCanceled;
            HandleAppCanceled();
        }
    }
}
