using Shared.Base.Stream.Interfaces;
using Shared.Openssl.Server;
using Shared.Service.Interfaces;

namespace Shared.Service
{
    /// <summary>
    /// Serves the service's local connections over TCP on loopback, not over an OS pipe; any
    /// local process can connect to the port.
    /// </summary>
    public class TcpServiceServerCommunicationFactory : IServiceServerCommunicationFactory
    {
        private readonly int _port;

        public TcpServiceServerCommunicationFactory(int port)
        {
            _port = port;
        }

        /// <summary>
        /// Without multipleConnections the listener stops accepting after the first client.
        /// </summary>
        public ICommunicationServer Create(bool multipleConnections)
        {
            var listener = new TcpSocketListener(_port, "Service", !multipleConnections);
            listener.Start();
            return listener;
        }
    }
}
