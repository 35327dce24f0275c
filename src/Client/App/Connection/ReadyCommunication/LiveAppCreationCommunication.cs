using System.IO;
using System.Threading.Tasks;
using Shared.Base.Stream.Interfaces;
using Shared.Client.App.Connection.Interfaces;
using Shared.Client.App.Connection.LiveAppCreation;
using Shared.Communication.JsonRpc;

namespace Shared.Client.App.Connection.ReadyCommunication
{
    /// <summary>
    /// Runs the ready handshake on a new interface connection and builds its app. It has no time
    /// limit: an interface that never sends ready keeps the task pending until it disconnects.
    /// </summary>
    public class LiveAppCreationCommunication
    {
        private readonly LiveAppFactory _liveAppFactory;
        private readonly ITextMessageCommunication _communication;
        private readonly bool _isMainConnection;
        private readonly TaskCompletionSource<ILiveApp> _ready = new TaskCompletionSource<ILiveApp>(TaskCreationOptions.RunContinuationsAsynchronously);
        private JsonRpcWorker _worker;

        public LiveAppCreationCommunication(LiveAppFactory liveAppFactory, ITextMessageCommunication communication, bool isMainConnection)
        {
            _liveAppFactory = liveAppFactory;
            _communication = communication;
            _isMainConnection = isMainConnection;
        }

        /// <summary>
        /// Starts the connection's worker; the task ends with the app once the interface is
        /// ready, or with an IOException when the connection drops first.
        /// </summary>
        public Task<ILiveApp> CreateReadyTask()
        {
            _worker = new JsonRpcWorker(new ReadyJsonRpcService(OnReady), _communication, "Live App", _isMainConnection);
            _worker.OnDisconnected += () => _ready.TrySetException(new IOException("The interface disconnected before it was ready."));
            _worker.Start();
            return _ready.Task;
        }

        /// <summary>
        /// Runs on the worker's call thread: the app's service takes over before the ready call
        /// is answered, so every later call reaches the app.
        /// </summary>
        private void OnReady(bool empower)
        {
            var app = _liveAppFactory.Create(_worker, _isMainConnection, empower);
            app.UpgradeService();
            _ready.TrySetResult(app);
        }
    }
}
