namespace Shared.Proxy
{
    /// <summary>
    /// One proxy of the OS settings: server, port (as text) and whether it is switched on.
    /// </summary>
    public class ProxyProperties
    {
        public ProxyProperties(string server, string port, bool isEnabled)
        {
            Server = server;
            Port = port;
            IsEnabled = isEnabled;
        }

        public string Server { get; set; }

        public string Port { get; set; }

        public bool IsEnabled { get; set; }
    }
}
