using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Ui.Interfaces;

namespace Shared.Client.App.Configuration
{
    /// <summary>
    /// The platform pieces the business logic is built with.
    /// </summary>
    public class AppConfiguration
    {
        /// <summary>
        /// Keeps the three services exactly as given; nothing here checks them for null.
        /// </summary>
        public AppConfiguration(ISettingsManager settingsManager, ISecureStorage secureStorage, IPlatformTools platformTools)
        {
            SettingsManager = settingsManager;
            SecureStorage = secureStorage;
            PlatformTools = platformTools;
        }

        public ISettingsManager SettingsManager { get; }

        public ISecureStorage SecureStorage { get; }

        public IPlatformTools PlatformTools { get; }
    }
}
