using System;
using System.IO;
using System.Net;
using Shared.Base.Stream.Interfaces;
using Shared.Client.Spa;
using Shared.Http;
using Shared.Openssl;
using Shared.Utility.Url;

namespace Shared.Communication.Rest.Factory
{
    /// <summary>
    /// Opens REST connections to one server URL, one resolved address at a time: https through
    /// OpenSslSocket, http through SocketCommunication. The connection timeout is in seconds.
    /// </summary>
    public class JsonRestConnectionFactory
    {
        private readonly Uri _url;
        private readonly int? _connectionTimeout;
        private IPAddress[] _ips = new IPAddress[0];
        private int _current;

        public JsonRestConnectionFactory(Uri url, int? connectionTimeout)
        {
            _url = url;
            _connectionTimeout = connectionTimeout;
        }

        /// <summary>
        /// Starts again at the first address; a failed lookup leaves none.
        /// </summary>
        public void ResolveIps()
        {
            UrlLookup.Lookup(_url, out var ips);
            _ips = ips ?? new IPAddress[0];
            _current = 0;
        }

        public bool HasMoreIps()
        {
            return _current < _ips.Length;
        }

        public void NextIp()
        {
            _current++;
        }

        /// <summary>
        /// Connects to the current address. caCertificate is the CA certificate the https server
        /// must chain to (null: the server is not checked). A failed connect raises an IOException.
        /// </summary>
        public RestBase CreateRest(string caCertificate, SpaConfig spa)
        {
            ICommunication communication = _url.Scheme == Uri.UriSchemeHttps
                ? new OpenSslSocket(_url, caCertificate, spa, _connectionTimeout)
                : new SocketCommunication(_url, _connectionTimeout, _url.Host);
            try
            {
                communication.Connect(_ips[_current].ToString());
            }
            catch (IOException)
            {
                communication.Dispose();
                throw;
            }

            return new RestBase(new HttpConnection(communication, new HttpHostname(_url.Authority)));
        }
    }
}
