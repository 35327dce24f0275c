using Shared.Client.Logic.Components.ClientApps.Interaction.Exceptions;
using Shared.Client.Logic.Components.ClientApps.Types;

namespace Shared.Client.Logic.Components.ClientApps.Store
{
    /// <summary>
    /// Reads one app from the store each time it is asked, so a running interaction sees the
    /// gateway's latest status and remedies for it.
    /// </summary>
    public class ClientAppStoreFetcher
    {
        private readonly string _appId;
        private readonly ClientAppStore _clientAppStore;

        public ClientAppStoreFetcher(string appId, ClientAppStore clientAppStore)
        {
            _appId = appId;
            _clientAppStore = clientAppStore;
        }

        /// <summary>
        /// Throws a MissingIdException once the app is no longer in the store.
        /// </summary>
        public ClientApp GetClientApp()
        {
            if (!_clientAppStore.TryGetClientApp(_appId, out var clientApp))
            {
                throw new MissingIdException($"Client app with ID '{_appId}' is no longer available");
            }

            return clientApp;
        }
    }
}
