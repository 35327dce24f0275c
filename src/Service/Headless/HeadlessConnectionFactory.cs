/*
 * Creates a new HeadlessJsonRpcService on each call. Every service it creates shares the
 * ConfigureParser and ServiceUiHandler given at construction.
 */
using Shared.Communication.JsonRpc.Interfaces;
using Shared.Service.Configurator;
using Shared.Service.Interfaces;

namespace Shared.Service.Headless
{
    public class HeadlessConnectionFactory : IJsonRpcServiceOnConnectionFactory
    {
        private readonly ConfigureParser _configureParser;
        private readonly ServiceUiHandler _serviceUiHandler;

        public HeadlessConnectionFactory(ConfigureParser configureParser, ServiceUiHandler serviceUiHandler)
        {
            _configureParser = configureParser;
            _serviceUiHandler = serviceUiHandler;
        }

        public IJsonRpcService CreateService()
        {
            // ServiceListener calls this once per opened connection, so state is shared across
            // connections only through the handler and parser.
            return new HeadlessJsonRpcService(_configureParser, _serviceUiHandler);
        }
    }
}
