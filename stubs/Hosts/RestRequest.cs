// Stand-in hosts (not the product's servers): one request as the stand-in controller received it.
using System;
using System.Collections.Generic;

namespace StandIn.Hosts
{
    /// <summary>
    /// Method, path (without the query), headers (names in any case) and the UTF-8 body.
    /// </summary>
    internal class RestRequest
    {
        public RestRequest(string method, string target, Dictionary<string, string> headers, string body)
        {
            var query = target.IndexOf('?');
            Method = method;
            Path = Uri.UnescapeDataString(query < 0 ? target : target.Substring(0, query));
            Headers = headers;
            Body = body;
        }

        public string Method { get; }

        public string Path { get; }

        public Dictionary<string, string> Headers { get; }

        public string Body { get; }
    }
}
