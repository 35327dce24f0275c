/*
 * Holds the name that HttpRequestWriter sends as the Host header; ToString formats it for logs.
 */
namespace Shared.Http
{
    public class HttpHostname
    {
        public HttpHostname(string hostname)
        {
            HostName = hostname;
        }

        public string HostName { get; private set; }

        public override string ToString()
        {
            return string.Format("[Hostname: {0}]", HostName);
        }
    }
}
