using System.Collections.Generic;
using Shared.Client.Logic.Components.ClientApps.Types;

namespace Shared.Client.Logic.Components.ClientApps
{
    /// <summary>
    /// The latest app list a gateway sent, keyed by app id; null until one arrives. A gateway
    /// sets it from its control-channel thread and the client-app logic reads it on its pass.
    /// </summary>
    public class ClientAppSource
    {
        private volatile Dictionary<string, ClientApp> _clientApps;

        public Dictionary<string, ClientApp> ClientApps
        {
            get => _clientApps;
            set => _clientApps = value;
        }
    }
}
