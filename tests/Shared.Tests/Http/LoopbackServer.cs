using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Shared.Communication.Rest.Server;
using Shared.Communication.Rest.Server.Factory.Interfaces;
using Shared.Http;
using Shared.Http.Header;
using Shared.Http.Server;
using StandIn.Hosts;
using Xunit;

namespace Shared.Tests.Http
{
    [DataContract]
    public class ItemContract
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "count")]
        public int Count { get; set; }
    }

    /// <summary>
    /// HTTP(S) server on 127.0.0.1 that reads requests and answers them through a
    /// JsonRestServerExecutor with this class as its service.
    /// </summary>
    public sealed class LoopbackServer : IRestServerService, IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port, which Port reads back after Start.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly X509Certificate2 _certificate;
        private readonly Func<HttpRequest, object, HttpResponse> _handler;
        private readonly bool _closeAfterResponse;
        private readonly JsonRestServerExecutor _executor;
        /// <summary>
        /// Open connections are kept so Dispose can close them too. Stopping the listener only ends
        /// accepting.
        /// </summary>
        private readonly ConcurrentBag<Socket> _sockets = new ConcurrentBag<Socket>();
        private int _connections;

        public LoopbackServer(X509Certificate2 certificate, Func<HttpRequest, object, HttpResponse> handler,
            bool closeAfterResponse = false)
        {
            _certificate = certificate;
            _handler = handler;
            _closeAfterResponse = closeAfterResponse;
            _executor = new JsonRestServerExecutor(this);
            _listener.Start();
            Task.Run(AcceptLoop);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public int Connections => _connections;

        public HttpRequest LastRequest { get; private set; }

        public static HttpResponse Respond(int code, string reason, string body)
        {
            var headers = new HttpHeaderDictionary();
            headers.Add("Content-Type", "application/json; charset=utf-8");
            return new HttpResponse(headers, new HttpResponseCode(code), reason, body);
        }

        public Type ContractType(HttpRequest request) => typeof(ItemContract);

        public HttpResponse Execute(HttpRequest request, object contract) => _handler(request, contract);

        public void Dispose()
        {
            _listener.Stop();
            foreach (var socket in _sockets)
            {
                socket.Dispose();
            }
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                Socket socket;
                try
                {
                    // Once Dispose stops the listener, this accept throws and the loop ends.
                    socket = await _listener.AcceptSocketAsync();
                }
                catch (Exception)
                {
                    return;
                }

                _sockets.Add(socket);
                // Every accepted socket counts, so the tests can tell a reused connection from a
                // new one.
                Interlocked.Increment(ref _connections);
                _ = Task.Run(() => Serve(socket));
            }
        }

        private void Serve(Socket socket)
        {
            try
            {
                Stream stream = new NetworkStream(socket, true);
                if (_certificate != null)
                {
                    // Disposing the SslStream also closes the network stream, which owns the
                    // socket.
                    var ssl = new SslStream(stream, false, (s, c, ch, e) => true);
                    ssl.AuthenticateAsServer(_certificate, false, false);
                    stream = ssl;
                }

                using (stream)
                {
                    // One buffer serves the whole connection and is handed to every read on it.
                    var received = new MemoryStream();
                    HttpRequest request;
                    while ((request = ReadRequest(stream, received)) != null)
                    {
                        LastRequest = request;
                        var response = _executor.Execute(request);
                        var body = Encoding.UTF8.GetBytes(response.Body ?? string.Empty);
                        var head = new StringBuilder($"HTTP/1.1 {response.Code.Code} {response.CodeText}\r\n");
                        foreach (var header in response.Headers.Headers)
                        {
                            head.Append($"{header.Key}: {header.Value}\r\n");
                        }

                        // The length counts UTF-8 bytes, not characters. A client on a kept-alive
                        // connection needs it to find the end of the body.
                        head.Append($"Content-Length: {body.Length}\r\n\r\n");
                        stream.Write(Encoding.ASCII.GetBytes(head.ToString()));
                        stream.Write(body);
                        // Closing after one response makes the client open a new connection for
                        // the next request.
                        if (_closeAfterResponse)
                        {
                            return;
                        }
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is System.Security.Authentication.AuthenticationException)
            {
                // The client went away or refused the handshake.
            }
        }

        /// <summary>
        /// The stand-in controller's reader; null when the connection ends first.
        /// </summary>
        private static HttpRequest ReadRequest(Stream stream, MemoryStream received)
        {
            // This returns null when the connection ends before a request. That ends the serve
            // loop.
            var request = RestServer.ReadRequest(stream, received);
            if (request == null)
            {
                return null;
            }

            var headers = new HttpHeaderDictionary();
            foreach (var header in request.Headers)
            {
                headers.Add(header.Key, header.Value);
            }

            // The request is rebuilt in the Shared.Http types the executor takes.
            return new HttpRequest(HttpRequestReader.MethodFromString(request.Method), new HttpUri(request.Path), headers, request.Body);
        }
    }

    public static class Bounded
    {
        /// <summary>
        /// Runs the call on another thread and fails the test if it takes longer than 30 s.
        /// </summary>
        public static T Run<T>(Func<T> call)
        {
            // Running the call on another thread means a hang fails the test instead of blocking
            // it.
            var task = Task.Run(call);
            try
            {
                // Wait throws AggregateException for a failed task. GetResult below rethrows the
                // original exception, so ThrowsAny sees its real type.
                task.Wait(TimeSpan.FromSeconds(30));
            }
            catch (AggregateException)
            {
                // Rethrown unwrapped below.
            }

            Assert.True(task.IsCompleted, "The call did not finish in time.");
            return task.GetAwaiter().GetResult();
        }
    }
}
