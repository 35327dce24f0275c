using System;
using System.Collections.Generic;
using Shared.Client.App;
using Shared.Client.App.Connection;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Debug;

namespace Shared.Client.Logic.Components.Ui
{
    /// <summary>
    /// The hub between the business logic and every interface. It keeps the state the interfaces
    /// show and the pending requests for input; events run on the caller's thread, outside the
    /// lock, so a handler may block its caller but never the action center.
    /// </summary>
    public class ActionCenter : IActionCenterProvider, IActionCenterConsumer
    {
        private readonly object _lock = new object();
        /// <summary>
        /// Only this list is guarded by _lock.
        /// </summary>
        private readonly List<IAction> _pendingActions = new List<IAction>();

        private List<Site> _sites = new List<Site>();
        private Dictionary<string, ClientApp> _apps = new Dictionary<string, ClientApp>();
        private string _displayName;
        private string _statusMessage;
        private ConnectionStatus _connectionStatus;
        private bool _hasPendingVersionUpdate;
        private List<LiveEntitlementsInfo> _entitlementTokens;
        private LiveTunServiceContract _tunServiceSettings;

        public event Action OnShutdown;
        public event LogoutDelegate OnLogout;
        public event Action<ReadyParams> OnReady;
        public event Action OnWipeData;
        public event Action<AppSettings> OnSettingsUpdated;
        public event Action<string> OnEncodedMimeUrlInvoked;
        public event Action<string> OnLocaleInvoked;
        public event Action OnReinitializeConnections;
        public event Action OnConfirmVersionUpdateInvoked;
        public event Action OnCleanUpState;
        public event Action<string> OnAppTriggered;
        public event Action OnAppCanceled;

        public event Action OnPendingConsumerActionsUpdated;
        public event Action<ConnectionStatus> OnConnectionStatus;
        public event Action<string> OnStatusMessageUpdated;
        public event Action<string> OnDisplayNameUpdated;
        public event Action<List<Site>> OnSitesUpdated;
        public event Action<Dictionary<string, ClientApp>> OnAppsUpdated;
        public event Action OnPendingUpdateChanged;
        public event Action<List<LiveEntitlementsInfo>> OnEntitlementTokenUpdated;
        public event Action<LiveTunServiceContract> OnTunDriverSettingsChanged;

        public ActionCenter(ClientType clientType)
        {
            ClientType = clientType;
        }

        public ClientType ClientType { get; }

        public AppSettings AppSettings { get; set; }

        /// <summary>
        /// On from the start, so that the first sign-in prompts reach the interfaces.
        /// </summary>
        public bool ShouldNotifyConsumer { get; set; } = true;

        public string OneTimeCaFingerprint { get; set; }

        public string IdentityProviderName { get; set; }

        public bool DeviceRingfence { get; set; }

        public List<RingfenceRuleContract> RingfenceRules { get; set; }

        public List<Site> Sites
        {
            get => _sites;
            // Each setter stores the value before notifying, so a handler that reads the property
            // sees the new value.
            set
            {
                _sites = value;
                Notify(OnSitesUpdated, value);
            }
        }

        public Dictionary<string, ClientApp> Apps
        {
            get => _apps;
            set
            {
                _apps = value;
                Notify(OnAppsUpdated, value);
            }
        }

        public string DisplayName
        {
            get => _displayName;
            set
            {
                _displayName = value;
                Notify(OnDisplayNameUpdated, value);
            }
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set
            {
                _statusMessage = value;
                Notify(OnStatusMessageUpdated, value);
            }
        }

        public ConnectionStatus ConnectionStatus
        {
            get => _connectionStatus;
            set
            {
                _connectionStatus = value;
                Notify(OnConnectionStatus, value);
            }
        }

        public List<LiveEntitlementsInfo> EntitlementTokens
        {
            get => _entitlementTokens;
            set
            {
                _entitlementTokens = value;
                Notify(OnEntitlementTokenUpdated, value);
            }
        }

        public LiveTunServiceContract TunServiceSettings
        {
            get => _tunServiceSettings;
            set
            {
                _tunServiceSettings = value;
                Notify(OnTunDriverSettingsChanged, value);
            }
        }

        public bool HasPendingVersionUpdate
        {
            get => _hasPendingVersionUpdate;
            set
            {
                _hasPendingVersionUpdate = value;
                Notify(OnPendingUpdateChanged);
            }
        }

        public void CleanUp()
        {
            Log.Debug("[ActionCenter: clean up]");
            lock (_lock)
            {
                _pendingActions.Clear();
            }

            // No event fires here, so interfaces keep showing the old sites, apps and status until
            // the next setter or SendCurrentState. Display name and connection status are kept.
            _sites = new List<Site>();
            _apps = new Dictionary<string, ClientApp>();
            _statusMessage = null;
        }

        public void SendCurrentState()
        {
            // Invokes the handlers even when ShouldNotifyConsumer is off, so an interface can
            // catch up. Apps, entitlements and tunnel settings are not resent.
            OnConnectionStatus?.Invoke(_connectionStatus);
            OnDisplayNameUpdated?.Invoke(_displayName);
            OnSitesUpdated?.Invoke(_sites);
            OnStatusMessageUpdated?.Invoke(_statusMessage);
            OnPendingUpdateChanged?.Invoke();
            OnPendingConsumerActionsUpdated?.Invoke();
        }

        public void RequestNewInput(IAction action)
        {
            lock (_lock)
            {
                // The same action requested twice is held once, but interfaces are notified on
                // every request.
                if (!_pendingActions.Contains(action))
                {
                    _pendingActions.Add(action);
                }
            }

            Log.Debug($"[ActionCenter: input requested '{action.GetType().Name}']");
            Notify(OnPendingConsumerActionsUpdated);
        }

        public void RemoveRequest(IAction action, bool silent)
        {
            bool removed;
            lock (_lock)
            {
                removed = _pendingActions.Remove(action);
            }

            // Notifies only when the action was actually pending and the caller did not ask for
            // silence.
            if (removed && !silent)
            {
                Notify(OnPendingConsumerActionsUpdated);
            }
        }

        public List<IAction> GetPendingConsumerActions()
        {
            lock (_lock)
            {
                // Returns a copy, so callers can iterate while requests are added or removed.
                return new List<IAction>(_pendingActions);
            }
        }

        public void Ready(ReadyParams readyParams)
        {
            OnReady?.Invoke(readyParams);
        }

        public void Logout(ErrorMessage message, bool removeCredentials = true)
        {
            // removeCredentials is true unless the caller says otherwise.
            OnLogout?.Invoke(removeCredentials, message);
        }

        public void Shutdown()
        {
            OnShutdown?.Invoke();
        }

        /// <summary>
        /// Changes the shown settings and hands them to the business logic to store.
        /// </summary>
        public void SetAutoStart(bool autoStart)
        {
            // AppSettings must be set before this is called.
            AppSettings.AutoStart = autoStart;
            OnSettingsUpdated?.Invoke(AppSettings);
        }

        public void SetEncodedMimeUrl(string url)
        {
            OnEncodedMimeUrlInvoked?.Invoke(url);
        }

        public void SetLocale(string locale)
        {
            OnLocaleInvoked?.Invoke(locale);
        }

        public void ConfirmVersionUpdate()
        {
            OnConfirmVersionUpdateInvoked?.Invoke();
        }

        public void WipeData()
        {
            OnWipeData?.Invoke();
        }

        public void ReinitializeConnections()
        {
            OnReinitializeConnections?.Invoke();
        }

        public void TriggerApp(string appId)
        {
            OnAppTriggered?.Invoke(appId);
        }

        public void CancelApp()
        {
            OnAppCanceled?.Invoke();
        }

        private void Notify(Action handler)
        {
            // While notification is off, setters still store their values; only the events are
            // skipped.
            if (ShouldNotifyConsumer)
            {
                handler?.Invoke();
            }
        }

        private void Notify<T>(Action<T> handler, T value)
        {
            if (ShouldNotifyConsumer)
            {
                handler?.Invoke(value);
            }
        }
    }
}
