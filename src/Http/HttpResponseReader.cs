using System;
using System.Globalization;
using System.IO;
using System.Text;
using Shared.Http.Header;

namespace Shared.Http
{
    /// <summary>
    /// Collects the bytes of one response until it is complete. The body is framed by
    /// Content-Length only: a response without it has no body, and chunked bodies are not read.
    /// Responses that never have a body (1xx, 204, 304) are returned as soon as their head is in.
    /// A head that is not HTTP raises FormatException.
    /// </summary>
    public class HttpResponseReader
    {
        private static readonly byte[] HeadEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
        private readonly MemoryStream _data = new MemoryStream();

        public void CleanUp()
        {
            _data.SetLength(0);
        }

        /// <summary>
        /// Null until the whole response has arrived.
        /// </summary>
        public HttpResponse FeedData(byte[] data)
        {
            _data.Write(data, 0, data.Length);
            var buffer = _data.GetBuffer();
            var length = (int)_data.Length;

            var headLength = buffer.AsSpan(0, length).IndexOf(HeadEnd);
            if (headLength < 0)
            {
                return null;
            }

            var lines = Encoding.ASCII.GetString(buffer, 0, headLength).Split("\r\n");
            var status = lines[0].Split(' ', 3);
            if (status.Length < 2 || !status[0].StartsWith("HTTP/", StringComparison.Ordinal) ||
                !int.TryParse(status[1], NumberStyles.None, CultureInfo.InvariantCulture, out var code))
            {
                throw new FormatException($"Not an HTTP response: '{lines[0]}'");
            }

            var headers = new HttpHeaderDictionary();
            for (var i = 1; i < lines.Length; i++)
            {
                var colon = lines[i].IndexOf(':');
                if (colon <= 0)
                {
                    throw new FormatException($"Not an HTTP header: '{lines[i]}'");
                }

                headers.Add(lines[i].Substring(0, colon).Trim(), lines[i].Substring(colon + 1).Trim());
            }

            var bodyStart = headLength + HeadEnd.Length;
            var bodyLength = code >= 200 && code != 204 && code != 304 ? ContentLength(headers) : 0;
            if (length - bodyStart < bodyLength)
            {
                return null;
            }

            var body = Encoding.UTF8.GetString(buffer, bodyStart, bodyLength);
            var reason = status.Length > 2 ? status[2] : string.Empty;
            return new HttpResponse(headers, new HttpResponseCode(code), reason, body, status[0]);
        }

        private static int ContentLength(HttpHeaderDictionary headers)
        {
            var contentLength = headers.Get("Content-Length");
            if (contentLength == null)
            {
                return 0;
            }

            if (!int.TryParse(contentLength, NumberStyles.None, CultureInfo.InvariantCulture, out var length))
            {
                throw new FormatException($"Not a Content-Length: '{contentLength}'");
            }

            return length;
        }
    }
}
