// Stand-in hosts (not the product's servers): the HTTPS server under the stand-in controller.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Shared.Client.Logic.Components.Controller.Contracts.Error;
using Shared.Debug;
using Shared.Utility.Json;
using StandIn.Hosts.Contracts;

namespace StandIn.Hosts
{
    /// <summary>
    /// HTTP/1.1 over TLS with keep-alive: requests framed by Content-Length only (no chunked
    /// bodies), answered one after the other with a JSON body and Content-Length (and Location for
    /// a SeeOtherContract body). A handler that throws gives 500.
    /// </summary>
    internal class RestServer : IDisposable
    {
        private static readonly byte[] HeadEnd = Encoding.ASCII.GetBytes("\r\n\r\n");

        private readonly TlsListener _listener;
        private readonly Func<RestRequest, (int Status, object Body)> _handler;

        public RestServer(string name, int port, X509Certificate2 certificate, Func<RestRequest, (int Status, object Body)> handler)
        {
            _handler = handler;
            _listener = new TlsListener(name, port, new SslServerAuthenticationOptions { ServerCertificate = certificate }, Serve);
        }

        public int Port => _listener.Port;

        public void Start()
        {
            _listener.Start();
        }

        public void Dispose()
        {
            _listener.Dispose();
        }

        private void Serve(SslStream stream)
        {
            var received = new MemoryStream();
            RestRequest request;
            while ((request = ReadRequest(stream, received)) != null)
            {
                (int Status, object Body) reply;
                try
                {
                    reply = _handler(request);
                }
                catch (Exception e)
                {
                    Log.Error($"[Controller] {request.Method} {request.Path} failed: {e}");
                    reply = (500, new RestErrorContract { Message = e.Message });
                }

                Log.Info($"[Controller] {request.Method} {request.Path} -> {reply.Status}");
                var body = Encoding.UTF8.GetBytes(Serializer.ToJson(reply.Body));
                // The reason phrase is only "OK" below 300 and "Error" otherwise, not the standard
                // phrase for the code (404 gives "Error", not "Not Found"); HTTP clients act on
                // the number.
                var head = Encoding.ASCII.GetBytes(
                    $"HTTP/1.1 {reply.Status} {(reply.Status < 300 ? "OK" : "Error")}\r\n" +
                    "Content-Type: application/json; charset=utf-8\r\n" +
                    $"Content-Length: {body.Length}\r\n" +
                    (reply.Body is SeeOtherContract seeOther ? $"Location: {seeOther.Location}\r\n" : string.Empty) +
                    "Connection: keep-alive\r\n\r\n");
                var response = new byte[head.Length + body.Length];
                head.CopyTo(response, 0);
                body.CopyTo(response, head.Length);
                stream.Write(response);
                stream.Flush();
            }
        }

        /// <summary>
        /// Null when the connection ends first. Bytes after the request stay in received.
        /// </summary>
        internal static RestRequest ReadRequest(Stream stream, MemoryStream received)
        {
            int headLength;
            while ((headLength = received.GetBuffer().AsSpan(0, (int)received.Length).IndexOf(HeadEnd)) < 0)
            {
                if (!ReadMore(stream, received))
                {
                    return null;
                }
            }

            var lines = Encoding.ASCII.GetString(received.GetBuffer(), 0, headLength).Split("\r\n");
            var requestLine = lines[0].Split(' ');
            if (requestLine.Length != 3)
            {
                throw new IOException($"Not an HTTP request: '{lines[0]}'");
            }

            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (var i = 1; i < lines.Length; i++)
            {
                var colon = lines[i].IndexOf(':');
                if (colon > 0)
                {
                    headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
                }
            }

            var bodyLength = headers.TryGetValue("Content-Length", out var value) ? int.Parse(value) : 0;
            var bodyStart = headLength + HeadEnd.Length;
            while (received.Length < bodyStart + bodyLength)
            {
                if (!ReadMore(stream, received))
                {
                    return null;
                }
            }

            var body = Encoding.UTF8.GetString(received.GetBuffer(), bodyStart, bodyLength);
            var rest = (int)received.Length - bodyStart - bodyLength;
            Array.Copy(received.GetBuffer(), bodyStart + bodyLength, received.GetBuffer(), 0, rest);
            received.SetLength(rest);
            return new RestRequest(requestLine[0], requestLine[1], headers, body);
        }

        private static bool ReadMore(Stream stream, MemoryStream received)
        {
            var chunk = new byte[8192];
            var read = stream.Read(chunk, 0, chunk.Length);
            if (read <= 0)
            {
                return false;
            }

            received.Seek(0, SeekOrigin.End);
            received.Write(chunk, 0, read);
            return true;
        }
    }
}
