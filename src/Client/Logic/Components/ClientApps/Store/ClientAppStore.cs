using System.Collections.Generic;
using Shared.Client.Logic.Components.ClientApps.Types;

namespace Shared.Client.Logic.Components.ClientApps.Store
{
    /// <summary>
    /// The apps of the session by id. A new list replaces the old one whole, so an app the
    /// gateway no longer sends is gone. Read and replaced from different threads.
    /// </summary>
    public class ClientAppStore
    {
        private readonly object _lock = new object();
        private Dictionary<string, ClientApp> _apps = new Dictionary<string, ClientApp>();

        public void StoreApps(Dictionary<string, ClientApp> apps)
        {
            lock (_lock)
            {
                _apps = new Dictionary<string, ClientApp>(apps);
            }
        }

        public bool StoredAppExists(string appId)
        {
            return TryGetClientApp(appId, out _);
        }

        public bool TryGetClientApp(string appId, out ClientApp clientApp)
        {
            clientApp = null;
            if (appId == null)
            {
                return false;
            }

            lock (_lock)
            {
                return _apps.TryGetValue(appId, out clientApp);
            }
        }
    }
}
