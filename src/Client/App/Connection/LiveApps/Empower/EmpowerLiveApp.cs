using Shared.Client.App.Connection.LiveApps.Empower.Incoming;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Communication.JsonRpc;
using Shared.Communication.JsonRpc.Interfaces;
using Shared.Communication.SimpleSync;

namespace Shared.Client.App.Connection.LiveApps.Empower
{
    /// <summary>
    /// Connection flavour that answers calls through EmpowerRpcService and pushes the current
    /// screen whole, through the same sync request as the legacy app, whenever the state it
    /// shows changes. It does not push entitlement, tunnel or update changes.
    /// </summary>
    public class EmpowerLiveApp : LiveApp
    {
        private readonly object _lock = new object();
        private readonly IActionCenterConsumer _actionCenter;
        private readonly EmpowerIncomingContractLogic _incomingContractLogic;
        private readonly SimpleSyncConnection _simpleSyncConnection;

        public override IJsonRpcService JsonRpcService { get; }

        public EmpowerLiveApp(JsonRpcWorker jsonRpcWorker, IActionCenterConsumer actionCenter, bool isMainConnection)
            : base(jsonRpcWorker, isMainConnection)
        {
            _actionCenter = actionCenter;
            _incomingContractLogic = new EmpowerIncomingContractLogic(new EmpowerActionCenter(actionCenter));
            JsonRpcService = new EmpowerRpcService(_incomingContractLogic);
            _simpleSyncConnection = new SimpleSyncConnection(jsonRpcWorker);

            _actionCenter.OnPendingConsumerActionsUpdated += SendView;
            _actionCenter.OnConnectionStatus += SendView;
            _actionCenter.OnStatusMessageUpdated += SendView;
            _actionCenter.OnDisplayNameUpdated += SendView;
            _actionCenter.OnSitesUpdated += SendView;
            _actionCenter.OnAppsUpdated += SendView;
        }

        public override void Ready()
        {
            _actionCenter.Ready(new ReadyParams());
        }

        public override void Shutdown()
        {
            _actionCenter.Shutdown();
        }

        /// <summary>
        /// Unsubscribes first so no change pushes through the disposed connection.
        /// </summary>
        public override void Dispose()
        {
            _actionCenter.OnPendingConsumerActionsUpdated -= SendView;
            _actionCenter.OnConnectionStatus -= SendView;
            _actionCenter.OnStatusMessageUpdated -= SendView;
            _actionCenter.OnDisplayNameUpdated -= SendView;
            _actionCenter.OnSitesUpdated -= SendView;
            _actionCenter.OnAppsUpdated -= SendView;
            _simpleSyncConnection.Dispose();
        }

        private void SendView(ConnectionStatus connectionStatus)
        {
            SendView();
        }

        private void SendView(object changed)
        {
            SendView();
        }

        /// <summary>
        /// Serialised, so two screens are never built and pushed at once.
        /// </summary>
        private void SendView()
        {
            lock (_lock)
            {
                _simpleSyncConnection.Save(_incomingContractLogic.GetView(), "");
            }
        }
    }
}
