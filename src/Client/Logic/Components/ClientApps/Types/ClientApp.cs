using System.Collections.Generic;

namespace Shared.Client.Logic.Components.ClientApps.Types
{
    /// <summary>
    /// An app the gateway offers, as the client keeps it: the name shown, where it opens, whether
    /// it may be opened and the remedies it asks for first.
    /// </summary>
    public class ClientApp
    {
        public ClientApp(string displayName, ClientAppStatus status, ClientAppData data, List<ClientAppRemedy> remedies)
        {
            DisplayName = displayName;
            Status = status;
            Data = data;
            Remedies = remedies;
        }

        public string DisplayName { get; }

        public ClientAppStatus Status { get; }

        public ClientAppData Data { get; }

        public List<ClientAppRemedy> Remedies { get; }
    }
}
