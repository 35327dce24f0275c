using System;
using Shared.Communication.JsonRpc.Interfaces;
using Shared.Debug;

namespace Shared.Client.App.Connection.ReadyCommunication
{
    /// <summary>
    /// Serves an interface connection until the interface says it is ready; it knows no other
    /// call. An interface that names no flavour, as the legacy one, gets the legacy app.
    /// </summary>
    public class ReadyJsonRpcService : IJsonRpcService
    {
        private const string EmpowerUi = "empower";

        private readonly Action<bool> _onReady;

        /// <summary>
        /// onReady gets whether the interface asked for the Empower flavour.
        /// </summary>
        public ReadyJsonRpcService(Action<bool> onReady)
        {
            _onReady = onReady;
        }

        public void ready(string ui = null)
        {
            Log.Debug($"received ready for ui '{ui}'");
            _onReady(ui == EmpowerUi);
        }

        public void on_error(long code, string message)
        {
            Log.Error($"Error received before ready with code '{code}' and message '{message}'");
        }
    }
}
