/*
 * Backs the legacy live UI in two directions: it rebuilds the full UI model on each action-center
 * event and saves it through the owning app, and it maps the UI's requests back onto the action
 * center. Pending actions get string ids kept in a two-way map, so the UI can later cancel or
 * answer a task by id. One private lock covers model building and id lookups. Logout, locale, auto
 * start and similar requests pass straight through to the consumer.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Client.App.Connection.LiveAppCreation;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Types;
using Shared.Client.Url;
using Shared.Debug;
using Log = Shared.Debug.Log;
using Version = Shared.Utility.Version;

namespace Shared.Client.App.Connection.LiveApps.Legacy
{
    public class LiveLogic : IDisposable
    {
        private readonly object _lock = new object();
        public IActionCenterConsumer Consumer { get; }
        private readonly LegacyLiveApp _app;
        private readonly bool _useLimitedRpc;
        /// <summary>
        /// Maps each pending action to the id sent to the UI and back again. Entries are only
        /// added, and only when an action first appears in a model.
        /// </summary>
        private readonly BiDirectionalDictionary<IAction> _actionToUi;
        /// <summary>
        /// Shared by all instances, so task ids stay distinct across connections; it is raised
        /// atomically, as connections build their models on their own threads.
        /// </summary>
        private static int _uniqueId;

        public LiveLogic(IActionCenterConsumer actionCenter, LegacyLiveApp app, bool useLimitedRpc = false)
        {
            _app = app;
            _useLimitedRpc = useLimitedRpc;
            _actionToUi = new BiDirectionalDictionary<IAction>();

            Consumer = actionCenter;
            // Each of these events leads to a full model push, and the two parameterized
            // SendUiRootModel overloads below adapt the event signatures to one push.
            Consumer.OnPendingConsumerActionsUpdated += SendUiRootModel;
            Consumer.OnConnectionStatus += SendUiRootModel;
            Consumer.OnStatusMessageUpdated += SendUiRootModel;
            Consumer.OnDisplayNameUpdated += SendUiRootModel;
            Consumer.OnSitesUpdated += SendUiRootModel;
            Consumer.OnEntitlementTokenUpdated += SendUiRootModel;
            Consumer.OnTunDriverSettingsChanged += SendUiRootModel;
            Consumer.OnPendingUpdateChanged += SendUiRootModel;
        }

        public void Dispose()
        {
            Consumer.OnPendingConsumerActionsUpdated -= SendUiRootModel;
            Consumer.OnConnectionStatus -= SendUiRootModel;
            Consumer.OnStatusMessageUpdated -= SendUiRootModel;
            Consumer.OnDisplayNameUpdated -= SendUiRootModel;
            Consumer.OnSitesUpdated -= SendUiRootModel;
            Consumer.OnEntitlementTokenUpdated -= SendUiRootModel;
            Consumer.OnTunDriverSettingsChanged -= SendUiRootModel;
            Consumer.OnPendingUpdateChanged -= SendUiRootModel;
        }

        private static string GenerateNewId()
        {
            // The first id handed out is "1", then "2", "3" and so on.
            return Interlocked.Increment(ref _uniqueId).ToString();
        }

        public void Ready()
        {
            Log.Info("UI is ready.");
            Consumer.Ready(new ReadyParams());
        }

        /// <summary>
        /// Built under the push's lock, so a status call and a push never hand out ids at once.
        /// </summary>
        public LiveUiContract GetStatus()
        {
            lock (_lock)
            {
                return CreateLiveUiContract();
            }
        }

        /// <summary>
        /// Throws rather than returning null for an id never handed out, so callers get an
        /// exception for unknown ids. Read under the push's lock, as a push may be adding ids.
        /// </summary>
        private IAction FindAction(string id)
        {
            lock (_lock)
            {
                if (!_actionToUi.GetObjectFromId(id, out IAction task))
                {
                    throw new Exception($"Could not find task:{id}");
                }

                return task;
            }
        }

        public void CancelTask(string id)
        {
            Log.Debug($"[CancelTask: id '{id}']");
            // An unknown id throws in FindAction, so nothing is cancelled and the exception
            // reaches the caller.
            var task = FindAction(id);
            task?.Cancel();
        }

        public void FeedTask(string id, JContainer contract)
        {
            Log.Trace($"[FeedTask: id '{id}']");

            // As in CancelTask, an unknown id throws here, outside the try, so the catch below
            // does not handle it.
            var task = FindAction(id);
            try
            {
                // The JSON is converted to the action's own contract type and then cast. A null
                // contract, or a result that isn't a LiveActionContract, submits null. Conversion
                // and submit errors are logged and swallowed.
                task.SubmitResponse((contract?.ToObject(task.ContractType)) as LiveActionContract);
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to convert or submit contract: {ex.Message}");
            }
        }

        protected virtual LiveProductVersionsContract GetProductVersions()
        {
            return new LiveProductVersionsContract
            {
                Client = Version.ApplicationVersion.Current().Version
            };
        }

        private void SendUiRootModel(ConnectionStatus connectionStatus)
        {
            SendUiRootModel();
        }

        private void SendUiRootModel(object changed)
        {
            SendUiRootModel();
        }

        private void SendUiRootModel()
        {
            // Holding the lock across building and saving means that two events firing together
            // build and save one after another, never interleaving id assignment.
            lock (_lock)
            {
                Log.Debug("[SendUiRootModel]");
                _app.Save(CreateLiveUiContract());
            }
        }

        private LiveUiContract CreateLiveUiContract()
        {
            var services = Consumer.Sites.Select(service => new LiveServiceContract
            {
                Name = service.Name,
                Connected = service.Connected,
                Gateway = service.ConnectedGateway
            }).Cast<object>().ToList();


            // Status is the enum name lowercased, so a value named Connected would become
            // connected. Settings falls back to AutoStart false when AppSettings is null, and
            // LimitedUi copies the constructor flag.
            var liveUiContract = new LiveUiContract
            {
                ControllerUrl = UrlFormatter.UserifyControllerUrl(Consumer.AppSettings.Profile.ControllerUrl),
                IdentityProviderName = Consumer.IdentityProviderName,
                User = new LiveUserContract { Name = Consumer.DisplayName },
                Status = Consumer.ConnectionStatus.ToString().ToLowerInvariant(),
                StatusMessage = Consumer.StatusMessage,
                Services = services,
                Entitlements = Consumer.EntitlementTokens,
                Versions = GetProductVersions(),
                Settings = new LiveAppSettingsContract { AutoStart = Consumer.AppSettings?.AutoStart ?? false, LimitedUi = _useLimitedRpc },
                RingfenceRules = Consumer.RingfenceRules,
                LiveTunServiceContract = Consumer.TunServiceSettings,
                HasPendingVersionUpdate = Consumer.HasPendingVersionUpdate
            };

            // Ids persist across pushes: an action already in the map keeps its id, and only new
            // ones take the next counter value. For example, pending actions A and B first get 1
            // and 2, and a later C gets 3 while A and B keep theirs, if no other connection takes
            // an id in between.
            foreach (var task in Consumer.GetPendingConsumerActions())
            {
                // An action the legacy interface has no form for is left out, not sent as null.
                if (task.ContractType == null)
                {
                    continue;
                }

                if (!_actionToUi.GetIdFromObject(task, out string id))
                {
                    id = GenerateNewId();
                    _actionToUi.AddObject(task, id);
                }

                // The id goes into the contract so the UI can name this task in cancelTask and
                // setTaskResult.
                liveUiContract.Tasks.Add(task.CreateContract(id));
            }

            return liveUiContract;
        }

        public void Logout(string reason)
        {
            Log.Info("Logout request received from UI.");
            // When ParseReason returns null the logout goes ahead without a display message.
            // Otherwise the reason is wrapped as an ErrorMessage.
            var logoutReason = Resources.DisplayMessages.ParseReason(reason);
            var displayMessage = logoutReason != null ? new ErrorMessage(logoutReason) : null;

            Consumer.Logout(displayMessage);
        }

        public void DisconnectSession()
        {
            Log.Info("Quit request received from mobile UI.");
            Consumer.Logout(null, false);
        }

        public void Shutdown()
        {
            Consumer.Shutdown();
        }

        public void Kamikaze()
        {
            Log.Info("Kamikaze request received from UI.");
            // Ends the process at once, without calling Shutdown or disposing anything.
            Process.GetCurrentProcess().Kill();
        }

        public void SetAutoStart(bool autoStart)
        {
            Consumer.SetAutoStart(autoStart);
        }

        public void SetEncodedMimeUrl(string url)
        {
            Consumer.SetEncodedMimeUrl(url);
        }

        public void SetLocale(string locale)
        {
            Consumer.SetLocale(locale);
        }

        public void ConfirmVersionUpdate()
        {
            Consumer.ConfirmVersionUpdate();
        }

        public void WipeData()
        {
            Consumer.WipeData();
        }

        public void ReinitializeConnections()
        {
            Consumer.ReinitializeConnections();
        }
    }
}
