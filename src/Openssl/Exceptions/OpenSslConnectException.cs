using System.IO;

namespace Shared.Openssl.Exceptions
{
    /// <summary>
    /// IOException for failed, lost or unconnected native TLS sockets.
    /// </summary>
    public class OpenSslConnectException : IOException
    {
        public OpenSslConnectException(string message) : base(message)
        {
        }
    }
}
