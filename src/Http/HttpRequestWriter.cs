/*
 * Serializes an HTTP request into a single byte buffer and sends it with one Send call. WriteText
 * encodes text as UTF-8 and hands off to WriteBinary. WriteBinary adds Content-Length,
 * Content-Type and Connection headers to the caller's headers. HeaderToOctets then adds Host and
 * renders the request line and headers through HttpRequestHeader.Write. The header bytes and
 * payload are concatenated so the request leaves in one write.
 */
using System;
using System.Text;
using Shared.Base.Stream.Interfaces;
using Shared.Http.Header;

namespace Shared.Http
{
    public class HttpRequestWriter
    {
        private readonly ICommunication _stream;
        private readonly HttpHostname _hostname;

        public HttpRequestWriter(ICommunication communication, HttpHostname hostname)
        {
            _stream = communication;
            _hostname = hostname;
        }

        public void WriteText(HttpMethod method, HttpUri uri, HttpMimeType mimeType, string text,
            HttpHeaderDictionary dictionary)
        {
            // Text becomes UTF-8 here, so Content-Length later counts bytes, not characters: "é"
            // is 2.
            var payloadData = Encoding.UTF8.GetBytes(text);
            WriteBinary(method, uri, mimeType, payloadData, dictionary);
        }

        public void WriteBinary(HttpMethod method, HttpUri uri, HttpMimeType mimeType, byte[] payloadData,
            HttpHeaderDictionary dictionary)
        {
            var httpHeaderDictionary = new HttpHeaderDictionary(dictionary);
            // Counts payload bytes, so an empty array sends Content-Length 0.
            httpHeaderDictionary.Add("Content-Length", payloadData.Length);
            httpHeaderDictionary.Add("Content-Type", mimeType.Mime);
            // Asks the server to keep the socket open, since HttpConnection reuses one stream for
            // many requests.
            httpHeaderDictionary.Add("Connection", "keep-alive");

            var headerData = HeaderToOctets(method, uri, httpHeaderDictionary);

            // Header bytes come first and the body follows; a 120-byte header and a 30-byte body
            // give a 150-byte buffer.
            byte[] buffer = new byte[headerData.Length + payloadData.Length];
            Array.Copy(headerData, buffer, headerData.Length);
            Array.Copy(payloadData, 0, buffer, headerData.Length, payloadData.Length);

            _stream.Send(buffer);
        }

        private byte[] HeaderToOctets(HttpMethod method, HttpUri uri, HttpHeaderDictionary dictionary)
        {
            var httpHeaderDictionary = new HttpHeaderDictionary(dictionary);
            httpHeaderDictionary.Add("Host", _hostname.HostName);

            string header = HttpRequestHeader.Write(method, uri, httpHeaderDictionary);
            return Encoding.UTF8.GetBytes(header);
        }
    }
}
