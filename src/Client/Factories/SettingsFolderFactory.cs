using Shared.Client.App.Configuration;
using Shared.Client.App.Interfaces;
using Shared.Cryptography.Interface.Certificate;

namespace Shared.Client.Factories
{
    /// <summary>
    /// Builds the settings, the secure storage and the service configuration on one settings
    /// folder. Everything built by one factory shares one secure storage object, so writes from
    /// the settings and from the configuration do not overwrite each other; two factories on one
    /// folder would.
    /// </summary>
    public class SettingsFolderFactory
    {
        private readonly string _settingsFolder;
        private readonly SecureStorage _secureStorage;

        public SettingsFolderFactory(string settingsFolder)
        {
            _settingsFolder = settingsFolder;
            _secureStorage = new SecureStorage(settingsFolder);
        }

        public AppConfiguration CreateAppConfiguration(bool isService, IPlatformTools platformTools)
        {
            return new AppConfiguration(new SettingsManager(_settingsFolder, _secureStorage, isService), _secureStorage, platformTools);
        }

        public IConfiguratorManager CreateConfiguratorManager(ICertificateManager certificateManager)
        {
            return new ConfiguratorManager(_settingsFolder, _secureStorage, certificateManager);
        }
    }
}
