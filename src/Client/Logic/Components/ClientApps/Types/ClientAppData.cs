using System;

namespace Shared.Client.Logic.Components.ClientApps.Types
{
    /// <summary>
    /// Where an app is opened.
    /// </summary>
    public class ClientAppData
    {
        public ClientAppData(Uri url)
        {
            Url = url;
        }

        public Uri Url { get; }
    }
}
