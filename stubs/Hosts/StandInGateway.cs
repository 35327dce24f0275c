// Stand-in hosts (not the product's servers): the stand-in gateway, a TLS tunnel endpoint on
// 127.0.0.1 that serves the control channel of src/Client/Logic/Components/ControlChannel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using Shared.Debug;

namespace StandIn.Hosts
{
    /// <summary>
    /// Takes tunnels from clients whose certificate the stand-in CA signed, with a server
    /// certificate for localhost from the same CA. Each tunnel keeps its own session: "login"
    /// needs a claims and an entitlement token that the stand-in signed and that have not expired;
    /// "update-tokens" before a login is answered with code 0 (no session). It carries no traffic.
    /// </summary>
    public class StandInGateway : IDisposable
    {
        /// <summary>
        /// The gateway's name and id in the site the controller hands out.
        /// </summary>
        public const string Name = "gateway";

        private readonly StandInAuthority _authority;
        private readonly TlsListener _listener;
        private readonly List<GatewaySession> _sessions = new List<GatewaySession>();
        private readonly List<string> _calls = new List<string>();

        internal StandInGateway(StandInAuthority authority, int port)
        {
            _authority = authority;
            var options = new SslServerAuthenticationOptions
            {
                ServerCertificate = authority.ServerCertificate,
                ClientCertificateRequired = true,
                RemoteCertificateValidationCallback = (sender, certificate, chain, errors) => authority.HasIssued(certificate)
            };
            _listener = new TlsListener("Gateway", port, options, Serve);
        }

        public int Port => _listener.Port;

        /// <summary>
        /// The calls received on all tunnels in order: the method name, followed by " error N"
        /// when it was refused with code N.
        /// </summary>
        public IReadOnlyList<string> Calls
        {
            get
            {
                lock (_calls)
                {
                    return _calls.ToList();
                }
            }
        }

        public void Start()
        {
            _listener.Start();
        }

        /// <summary>
        /// Sends a JSON-RPC notification (for example "on_token_renewal_notification" with
        /// {id, timeLeft}) on every open tunnel.
        /// </summary>
        public void Notify(string method, object parameters)
        {
            List<GatewaySession> sessions;
            lock (_sessions)
            {
                sessions = _sessions.ToList();
            }

            foreach (var session in sessions)
            {
                try
                {
                    session.Notify(method, parameters);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                    Log.Debug($"[Gateway] {method} not sent: {e.Message}");
                }
            }
        }

        public void Dispose()
        {
            _listener.Dispose();
        }

        private void Serve(SslStream stream)
        {
            var session = new GatewaySession(stream, _authority, RecordCall);
            lock (_sessions)
            {
                _sessions.Add(session);
            }

            try
            {
                session.Run();
            }
            finally
            {
                lock (_sessions)
                {
                    _sessions.Remove(session);
                }
            }
        }

        private void RecordCall(string call)
        {
            Log.Info($"[Gateway] {call}");
            lock (_calls)
            {
                _calls.Add(call);
            }
        }
    }
}
