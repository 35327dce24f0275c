/*
 * Holds a parsed HTTP response: headers, status code, status text, body as a string, and protocol
 * version. All properties are set only by the constructors. The four-argument constructor fills
 * Version with "HTTP/1.1". ToString leaves Version out.
 */
using Shared.Http.Header;

namespace Shared.Http
{
    public class HttpResponse
    {
        public HttpResponse(HttpHeaderDictionary headers, HttpResponseCode code, string codeText, string body,
            string version)
        {
            Code = code;
            // Stores a new HttpHeaderDictionary built from the given headers rather than the
            // caller's instance.
            Headers = new HttpHeaderDictionary(headers);
            CodeText = codeText;
            Body = body;
            Version = version;
        }

        public HttpResponse(HttpHeaderDictionary headers, HttpResponseCode code, string codeText, string body) : this(
            headers, code, codeText, body, "HTTP/1.1")
        {
        }

        public string Version { get; private set; }

        public HttpHeaderDictionary Headers { get; private set; }

        public HttpResponseCode Code { get; private set; }

        public string CodeText { get; private set; }

        public string Body { get; private set; }

        public override string ToString()
        {
            return string.Format("[HttpResponse: Headers={0}, Code={1}, CodeText={2}, Payload={3}]", Headers, Code,
                CodeText, Body);
        }
    }
}
