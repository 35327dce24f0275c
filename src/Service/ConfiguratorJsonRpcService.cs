/*
 * Serves configuration over JSON-RPC. get_config returns the stored configuration from
 * ConfigureParser. send_config converts the incoming JSON into a ConfigurationContract and parses
 * it. remove_config deletes the stored configuration. send_config, remove_config and
 * request_reload all end in ReloadService, which reloads the config handler and then calls the
 * subclass's Logout. Subclasses supply Logout, get_status and on_error.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Shared.Client.Logic.Exceptions;
using Shared.Communication.JsonRpc.Interfaces;
using Shared.Debug;
using Shared.Service.Configurator;
using Shared.Service.Configurator.Contracts;
using Shared.Service.Interfaces;
using Shared.Utility.Json;

namespace Shared.Service
{
    public abstract class ConfiguratorJsonRpcService : IJsonRpcService
    {
        private readonly ConfigureParser _configureParser;
        private readonly IServiceConfigHandler _configHandler;

        public ConfiguratorJsonRpcService(ConfigureParser configureParser, IServiceConfigHandler configHandler)
        {
            _configureParser = configureParser;
            _configHandler = configHandler;
        }

        /// <summary>
        /// Passed to GetConfig on every get_config call. It is false unless a subclass sets it.
        /// </summary>
        protected bool IgnoreAuthenticationParameters = false;

        protected abstract void Logout();
        public StoredConfigurationContract get_config()
        {
            Log.Info("Recieved get config request");
            return _configureParser.GetConfig(IgnoreAuthenticationParameters);
        }

        public GenericContract remove_config()
        {
            Log.Info($"Recieved request to remove config");
            var genericContract = _configureParser.RemoveConfig();
            ReloadService();
            return genericContract;
        }

        public ConfigurationResponseContract send_config(JContainer configurationObject)
        {
            Log.Info("Recieved requested configuration");

            var configurationContract = Serializer.ToTypeFromObject<ConfigurationContract>(configurationObject);
            var parseResults = _configureParser.ParseConfigureParams(configurationContract);

            // The reload runs even when every parse result failed.
            ReloadService();

            // Success is true when at least one result succeeded, so an empty result list reports
            // false.
            return new ConfigurationResponseContract()
            {
                Success = parseResults.Any(result => result.Success),
                Results = parseResults
            };
        }

        public abstract StatusContract get_status();

        public GenericContract request_reload()
        {
            Log.Info("Received reload request");
            ReloadService();
            return new GenericContract
            {
                Success = true
            };
        }

        public abstract void on_error(long code, string message);

        // The method is named reload, but it actually results in a hard logout. After the logout, the controller
        // picks up the new configuration.
        private void ReloadService()
        {
            // The handler reloads first, so the new configuration is already in place when the
            // logout below forces a fresh sign-in.
            _configHandler.Reload();
            Logout();
        }
    }
}
