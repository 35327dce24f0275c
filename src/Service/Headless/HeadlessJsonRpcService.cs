/*
 * Headless form of the configurator RPC service. ServiceUiHandler is the config handler for the
 * base class and also supplies logout, status and error reporting.
 */
using Shared.Debug;
using Shared.Service.Configurator;
using Shared.Service.Configurator.Contracts;

namespace Shared.Service.Headless
{
    internal class HeadlessJsonRpcService : ConfiguratorJsonRpcService
    {
        private readonly ServiceUiHandler _serviceUiHandler;

        /// <summary>
        /// The same handler goes to the base as its IServiceConfigHandler, so ReloadService's
        /// Reload and Logout both reach this one object.
        /// </summary>
        public HeadlessJsonRpcService(ConfigureParser configureParser, ServiceUiHandler serviceUiHandler) : base(configureParser, serviceUiHandler) {
            _serviceUiHandler = serviceUiHandler;
        }

        protected override void Logout()
        {
            _serviceUiHandler.RequestLogout();
        }

        // Returns the latest connection status and errors of the service.
        public override StatusContract get_status()
        {
            Log.Info("Received status request");
            return new StatusContract
            {
                Status = _serviceUiHandler.GetConnectionStatus(),
                Errors = _serviceUiHandler.GetLastErrors()
            };
        }

        /// <summary>
        /// Only the message is logged. The code is ignored.
        /// </summary>
        public override void on_error(long code, string message)
        {
            Log.Error("Received unhandled error. " + message);
        }
    }
}
