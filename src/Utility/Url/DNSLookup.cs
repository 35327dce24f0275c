using System.IO;
using System.Net;

namespace Shared.Utility.Url
{
    public static class DNSLookup
    {
        /// <summary>
        /// Lookup the host address via the default DNS service.
        /// </summary>
        /// <param name="host">Host address.</param>
        /// <param name="timeout">Timeout in seconds.</param>
        /// <param name="entry">Out that holds the ip the host address was translated to.</param>
        public static void Resolve(string host, int timeout, out IPHostEntry entry)
        {
            // The lookup is not cancelled on timeout; it keeps running in the background.
            var task = Dns.GetHostEntryAsync(host);

            // timeout is seconds, so 10 waits 10000 ms. Lookup failures surface from Wait as an
            // AggregateException.
            if (!task.Wait(timeout * 1000))
                throw new IOException($"Timeout when looking up '{host}'.");

            entry = task.Result;
        }
    }
}
