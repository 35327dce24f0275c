using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Shared.Communication.Rest.Server;
using Shared.Communication.Rest.Server.Factory.Interfaces;
using Shared.Http;
using Shared.Http.Header;
using Shared.Http.Server;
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
    /// Test CA and certificates signed by it.
    /// </summary>
    public class TestCa
    {
        public TestCa(string name)
        {
            var key = RSA.Create(2048);
            var request = new CertificateRequest($"CN={name}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true));
            Certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
        }

        public X509Certificate2 Certificate { get; }

        public string Pem => Certificate.ExportCertificatePem();

        public X509Certificate2 Issue(string dnsName)
        {
            var key = RSA.Create(2048);
            var request = new CertificateRequest($"CN={dnsName}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName(dnsName);
            request.CertificateExtensions.Add(names.Build());
            return Sign(request).CopyWithPrivateKey(key);
        }

        public X509Certificate2 Sign(CertificateRequest request)
        {
            var serial = BitConverter.GetBytes(DateTime.UtcNow.Ticks);
            return request.Create(Certificate, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(29), serial);
        }
    }

    /// <summary>
    /// HTTP(S) server on 127.0.0.1 that reads requests and answers them through a
    /// JsonRestServerExecutor with this class as its service.
    /// </summary>
    public sealed class LoopbackServer : IRestServerService, IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly X509Certificate2 _certificate;
        private readonly Func<HttpRequest, object, HttpResponse> _handler;
        private readonly bool _closeAfterResponse;
        private readonly JsonRestServerExecutor _executor;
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
                    socket = await _listener.AcceptSocketAsync();
                }
                catch (Exception)
                {
                    return;
                }

                _sockets.Add(socket);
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
                    var ssl = new SslStream(stream, false, (s, c, ch, e) => true);
                    ssl.AuthenticateAsServer(_certificate, false, false);
                    stream = ssl;
                }

                using (stream)
                {
                    HttpRequest request;
                    while ((request = ReadRequest(stream)) != null)
                    {
                        LastRequest = request;
                        var response = _executor.Execute(request);
                        var body = Encoding.UTF8.GetBytes(response.Body ?? string.Empty);
                        var head = new StringBuilder($"HTTP/1.1 {response.Code.Code} {response.CodeText}\r\n");
                        foreach (var header in response.Headers.Headers)
                        {
                            head.Append($"{header.Key}: {header.Value}\r\n");
                        }

                        head.Append($"Content-Length: {body.Length}\r\n\r\n");
                        stream.Write(Encoding.ASCII.GetBytes(head.ToString()));
                        stream.Write(body);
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

        private static HttpRequest ReadRequest(Stream stream)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                var b = stream.ReadByte();
                if (b < 0)
                {
                    return null;
                }

                head.Append((char)b);
            }

            var lines = head.ToString().Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
            var requestLine = lines[0].Split(' ');
            var headers = new HttpHeaderDictionary();
            for (var i = 1; i < lines.Length; i++)
            {
                var colon = lines[i].IndexOf(':');
                headers.Add(lines[i].Substring(0, colon), lines[i].Substring(colon + 1).Trim());
            }

            var body = new byte[int.Parse(headers.Get("Content-Length") ?? "0")];
            stream.ReadExactly(body);
            return new HttpRequest(HttpRequestReader.MethodFromString(requestLine[0]), new HttpUri(requestLine[1]),
                headers, Encoding.UTF8.GetString(body));
        }
    }

    public static class Bounded
    {
        /// <summary>
        /// Runs the call on another thread and fails the test if it takes longer than 30 s.
        /// </summary>
        public static T Run<T>(Func<T> call)
        {
            var task = Task.Run(call);
            try
            {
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
