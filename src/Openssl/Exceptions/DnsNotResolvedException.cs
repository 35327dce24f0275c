using System.IO;

namespace Shared.Openssl.Exceptions
{
    /// <summary>
    /// IOException raised when Connect cannot resolve the URL's host.
    /// </summary>
    public class DnsNotResolvedException : IOException
    {
        public DnsNotResolvedException(string message) : base(message)
        {
        }
    }
}
