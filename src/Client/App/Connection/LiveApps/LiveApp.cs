/*
 * Base for live-app connections. Subclasses supply the RPC service and the lifecycle methods,
 * while this class keeps the worker and the main-connection flag and hands the service to the
 * worker in UpgradeService.
 */
using System;
using Shared.Client.App.Connection.Interfaces;
using Shared.Communication.JsonRpc;
using Shared.Communication.JsonRpc.Interfaces;

namespace Shared.Client.App.Connection.LiveApps
{
    public abstract class LiveApp : ILiveApp, IDisposable
    {
        protected readonly JsonRpcWorker JsonRpcWorker;

        public abstract void Ready();

        public abstract IJsonRpcService JsonRpcService { get; }

        public abstract void Shutdown();

        public abstract void Dispose();

        public bool IsMainConnection { get; }

        protected LiveApp(JsonRpcWorker jsonRpcWorker, bool isMainConnection)
        {
            JsonRpcWorker = jsonRpcWorker;
            IsMainConnection = isMainConnection;
        }

        public void UpgradeService()
        {
            // This reads the abstract JsonRpcService, so it must run after the subclass
            // constructor has set that property.
            JsonRpcWorker.UpgradeService(JsonRpcService);
        }

        public void WaitDisconnect()
        {
            JsonRpcWorker.WaitForDisconnect();
        }
    }
}
