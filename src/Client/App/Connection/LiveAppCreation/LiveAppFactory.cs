using Shared.Client.App.Connection.LiveApps;
using Shared.Client.App.Connection.LiveApps.Empower;
using Shared.Client.App.Connection.LiveApps.Legacy;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Communication.JsonRpc;

namespace Shared.Client.App.Connection.LiveAppCreation
{
    /// <summary>
    /// Builds the app for an interface connection in the flavour the interface asked for; it
    /// does not hand the app's service to the worker.
    /// </summary>
    public class LiveAppFactory
    {
        private readonly IActionCenterConsumer _actionCenter;
        private readonly bool _useLimitedRpc;

        public LiveAppFactory(IActionCenterConsumer actionCenter, bool useLimitedRpc)
        {
            _actionCenter = actionCenter;
            _useLimitedRpc = useLimitedRpc;
        }

        public LiveApp Create(JsonRpcWorker jsonRpcWorker, bool isMainConnection, bool empower)
        {
            if (empower)
            {
                return new EmpowerLiveApp(jsonRpcWorker, _actionCenter, isMainConnection);
            }

            return new LegacyLiveApp(jsonRpcWorker, _actionCenter, isMainConnection, _useLimitedRpc);
        }
    }
}
