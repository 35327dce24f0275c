/*
 * Legacy live-app connection that links a JSON-RPC worker to the action center. LiveLogic watches
 * consumer events and pushes a fresh UI model through Save into a SimpleSyncConnection, while
 * LiveRpc serves the UI's incoming calls on the same logic. Ready, Shutdown and Dispose pass
 * straight to LiveLogic, and Dispose also disposes the sync connection.
 */
using Newtonsoft.Json;
using Shared.Client.App.Connection.Interfaces;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Communication.JsonRpc;
using Shared.Communication.JsonRpc.Interfaces;
using Shared.Communication.SimpleSync;

namespace Shared.Client.App.Connection.LiveApps.Legacy
{
    public class LegacyLiveApp : LiveApp
    {
        private readonly LiveLogic _liveLogic;
        private readonly SimpleSyncConnection _simpleSyncConnection;

        public override IJsonRpcService JsonRpcService { get; }

        public LegacyLiveApp(JsonRpcWorker jsonRpcWorker, IActionCenterConsumer actionCenter, bool isMainConnection, bool useLimitedRpc = false)
            : base(jsonRpcWorker, isMainConnection)
        {
            // LiveLogic subscribes to consumer events in its constructor, so updates can reach
            // Save from that point: the sync connection is made first.
            _simpleSyncConnection = new SimpleSyncConnection(jsonRpcWorker);
            // Passing this lets LiveLogic call Save, so each UI model goes out over the sync
            // connection created above.
            _liveLogic = new LiveLogic(actionCenter, this, useLimitedRpc);
            JsonRpcService = new LiveRpc(_liveLogic);
        }

        public override void Ready()
        {
            _liveLogic.Ready();
        }

        public override void Dispose()
        {
            // LiveLogic unsubscribes first, so consumer events stop starting new Save calls before
            // the sync connection is disposed.
            _liveLogic.Dispose();
            _simpleSyncConnection.Dispose();
        }

        public override void Shutdown()
        {
            _liveLogic.Shutdown();
        }

        public void Save(object data)
        {
            _simpleSyncConnection.Save(data, "");
        }
    }
}
