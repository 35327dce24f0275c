using System.Text;

namespace Shared.Http.Header
{
    /// <summary>
    /// Writes the head of an HTTP/1.1 request: request line, one line per header, blank line.
    /// </summary>
    public static class HttpRequestHeader
    {
        private const string LineEnd = "\r\n";

        public static string Write(HttpMethod method, HttpUri uri, HttpHeaderDictionary headers)
        {
            var head = new StringBuilder();
            head.Append(method.ToString().ToUpperInvariant()).Append(' ').Append(uri).Append(" HTTP/1.1").Append(LineEnd);
            foreach (var header in headers.Headers)
            {
                head.Append(header.Key).Append(": ").Append(header.Value).Append(LineEnd);
            }

            return head.Append(LineEnd).ToString();
        }
    }
}
