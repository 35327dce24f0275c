/*
 * Holds the MIME type string that HttpRequestWriter sends as the Content-Type header value.
 */
namespace Shared.Http
{
    public class HttpMimeType
    {
        public HttpMimeType(string mimeType)
        {
            Mime = mimeType;
        }

        public string Mime { get; private set; }

        public override string ToString()
        {
            return string.Format("[Mime: {0}]", Mime);
        }
    }
}
