using Shared.Http.Header;

namespace Shared.Http
{
    /// <summary>
    /// A request as a server received it, with its body decoded as UTF-8 text.
    /// </summary>
    public class HttpRequest
    {
        public HttpRequest(HttpMethod method, HttpUri uri, HttpHeaderDictionary headers, string body)
        {
            Method = method;
            Uri = uri;
            Headers = headers;
            Body = body;
        }

        public HttpMethod Method { get; }

        public HttpUri Uri { get; }

        public HttpHeaderDictionary Headers { get; }

        public string Body { get; }
    }
}
