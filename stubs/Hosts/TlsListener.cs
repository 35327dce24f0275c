// Stand-in hosts (not the product's servers): the TLS listener under the stand-in controller and
// gateway.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using Shared.Debug;

namespace StandIn.Hosts
{
    /// <summary>
    /// Accepts TCP connections on 127.0.0.1, makes each a TLS server stream and serves it on a
    /// background thread of its own until serve returns or the connection ends. A handshake that
    /// takes longer than 10 s is dropped. Dispose closes the listener and every open connection.
    /// </summary>
    internal class TlsListener : IDisposable
    {
        private static readonly TimeSpan HandshakeTimeout = TimeSpan.FromSeconds(10);

        private readonly string _name;
        private readonly TcpListener _listener;
        private readonly SslServerAuthenticationOptions _options;
        private readonly Action<SslStream> _serve;
        private readonly List<SslStream> _open = new List<SslStream>();
        private bool _stopped;

        public TlsListener(string name, int port, SslServerAuthenticationOptions options, Action<SslStream> serve)
        {
            _name = name;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _options = options;
            _serve = serve;
        }

        /// <summary>
        /// The port listened on; the one the system picked once started with port 0.
        /// </summary>
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public void Start()
        {
            _listener.Start();
            Run(AcceptLoop, _name + " accept");
            Log.Info($"[{_name}] Listening on 127.0.0.1:{Port}.");
        }

        public void Dispose()
        {
            lock (_open)
            {
                _stopped = true;
                foreach (var stream in _open)
                {
                    stream.Dispose();
                }

                _open.Clear();
            }

            _listener.Stop();
        }

        private static void Run(ThreadStart work, string name)
        {
            new Thread(work) { IsBackground = true, Name = name }.Start();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                Socket socket;
                try
                {
                    socket = _listener.AcceptSocket();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }

                Run(() => Serve(socket), _name + " connection");
            }
        }

        private void Serve(Socket socket)
        {
            var stream = new SslStream(new NetworkStream(socket, true));
            lock (_open)
            {
                if (_stopped)
                {
                    stream.Dispose();
                    return;
                }

                _open.Add(stream);
            }

            try
            {
                using (var timeout = new CancellationTokenSource(HandshakeTimeout))
                {
                    stream.AuthenticateAsServerAsync(_options, timeout.Token).GetAwaiter().GetResult();
                }

                _serve(stream);
            }
            catch (Exception e)
            {
                // Whatever a peer sends, only its own connection ends.
                Log.Debug($"[{_name}] Connection ended: {e.Message}");
            }
            finally
            {
                lock (_open)
                {
                    _open.Remove(stream);
                }

                stream.Dispose();
            }
        }
    }
}
