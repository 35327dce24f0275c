/*
 * Resolves a URL's host and returns the URL with the host replaced by an IP address. IP literals
 * are used as is, and names go through DNSLookup with a 10-second timeout. Any failure is logged
 * and yields null.
 */
using System;
using System.Net;
using Shared.Debug;

namespace Shared.Utility.Url
{
    public static class UrlLookup
    {
        // Lookup the url through DNS. Returns null if lookup fails.
        public static Uri Lookup(Uri url, out IPAddress[] ips)
        {
            // Callers get null addresses whenever the lookup fails.
            ips = null;

            try
            {
                var host = url.Host;
                Log.Info($"Resolving hostname '{host}'");

                if (IPAddress.TryParse(host, out var address))
                {
                    ips = new[] { address };
                }
                else
                {
                    DNSLookup.Resolve(host, 10, out var entry);
                    // The first resolved address replaces the host, and the full list goes out
                    // through ips. An empty list throws here and is caught below.
                    host = entry.AddressList[0].ToString();
                    ips = entry.AddressList;
                }

                // UriBuilder keeps the scheme, port, path and query; only the host changes.
                return new UriBuilder(url) { Host = host }.Uri;
            }
            catch (AggregateException e)
            {
                // A failed DNS task surfaces wrapped in an AggregateException, so the inner
                // message is the one logged.
                Log.Warn($"Lookup of '{url?.Host}' failed: {e.InnerException?.Message}");
            }
            catch (Exception e)
            {
                Log.Warn($"Lookup of '{url?.Host}' failed: {e.Message}");
            }

            return null;
        }

        /// <summary>
        /// Convenience overload that discards the resolved addresses.
        /// </summary>
        public static Uri Lookup(Uri url) => Lookup(url, out _);
    }
}
