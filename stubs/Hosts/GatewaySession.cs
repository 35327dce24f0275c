// Stand-in hosts (not the product's servers): one tunnel of the stand-in gateway, speaking the
// control frames of src/Proxy/VpnProxySite.cs.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Tokens.Contracts;
using Shared.Debug;
using Shared.Utility.Json;
using StandIn.Hosts.Contracts;

namespace StandIn.Hosts
{
    /// <summary>
    /// Sends READY once the tunnel is open, answers PING with PONG and the JSON-RPC calls "login"
    /// and "update-tokens" with true or an error code, and sends notifications; the session's
    /// claims token is announced with on_token_renewal_notification ten seconds before it ends,
    /// as a gateway tells of expiring tokens. Data frames and
    /// fragmented control frames are read and dropped (no data plane); its own frames are never
    /// compressed or fragmented.
    /// </summary>
    internal class GatewaySession
    {
        private const byte ControlFrame = 0xFA;
        private const byte Ready = 0x00;
        private const byte Ping = 0x02;
        private const byte Pong = 0x03;
        private const byte JsonRpc = 0x07;
        private const byte Uncompressed = 0x00;
        private const byte ZlibCompression = 0x02;

        private const int NoSession = 0;
        private const int InvalidMessage = 2;
        private const int ClaimsTokenInvalid = 3;
        private const int EntitlementTokenInvalid = 4;
        private const int ClaimsTokenExpired = 5;
        private const int EntitlementTokenExpired = 6;

        private readonly Stream _stream;
        private readonly StandInAuthority _authority;
        private readonly Action<string> _onCall;
        private readonly object _writeLock = new object();
        private static readonly TimeSpan RenewalLead = TimeSpan.FromSeconds(10);

        private AuthTokenContract _session;
        private Timer _renewal;

        public GatewaySession(Stream stream, StandInAuthority authority, Action<string> onCall)
        {
            _stream = stream;
            _authority = authority;
            _onCall = onCall;
        }

        /// <summary>
        /// Serves the tunnel until it closes.
        /// </summary>
        public void Run()
        {
            using var renewal = _renewal = new Timer(_ => AnnounceRenewal());
            Write(Ready, new byte[0]);
            var header = new byte[4];
            while (_stream.ReadAtLeast(header, header.Length, false) == header.Length)
            {
                var payload = new byte[header[2] * 256 + header[3]];
                if (_stream.ReadAtLeast(payload, payload.Length, false) != payload.Length)
                {
                    return;
                }

                if (header[0] != ControlFrame)
                {
                    continue;
                }

                if (header[1] == Ping)
                {
                    Write(Pong, payload);
                }
                else if (header[1] == JsonRpc && payload.Length > 1)
                {
                    Handle(Unpack(payload));
                }
            }
        }

        /// <summary>
        /// Sends a JSON-RPC notification (no id) in one control frame.
        /// </summary>
        public void Notify(string method, object parameters)
        {
            Send(new RpcMessageContract { Method = method, Params = parameters });
        }

        private static string Unpack(byte[] payload)
        {
            if (payload[0] == Uncompressed)
            {
                return Encoding.ASCII.GetString(payload, 1, payload.Length - 1);
            }

            if (payload[0] != ZlibCompression)
            {
                throw new InvalidDataException($"Unknown compression {payload[0]}.");
            }

            using (var zlib = new ZLibStream(new MemoryStream(payload, 1, payload.Length - 1), CompressionMode.Decompress))
            using (var text = new StreamReader(zlib, Encoding.ASCII))
            {
                return text.ReadToEnd();
            }
        }

        private void Handle(string text)
        {
            RpcMessageContract call;
            try
            {
                call = Serializer.ToObject<RpcMessageContract>(text);
            }
            catch (FormatException e)
            {
                Log.Warn($"[Gateway] Not JSON-RPC: {e.Message}");
                return;
            }

            // Answers to notifications and notifications from the client need nothing back.
            if (call?.Method == null || call.Id == null || call.Id.Type == JTokenType.Null)
            {
                return;
            }

            var tokens = (call.Params as JObject)?.ToObject<AuthTokenContract>() ?? new AuthTokenContract();
            int? error;
            switch (call.Method)
            {
                case "login":
                    error = Check(tokens, true);
                    if (error == null)
                    {
                        _session = tokens;
                    }

                    break;
                case "update-tokens":
                    error = _session == null ? NoSession : Check(tokens, false);
                    if (error == null)
                    {
                        _session.ClaimsToken = tokens.ClaimsToken ?? _session.ClaimsToken;
                        _session.EntitlementToken = tokens.EntitlementToken ?? _session.EntitlementToken;
                        _session.UntrustedClaimsToken = tokens.UntrustedClaimsToken ?? _session.UntrustedClaimsToken;
                    }

                    break;
                default:
                    error = InvalidMessage;
                    break;
            }

            var claims = error == null ? _authority.ReadToken<ClaimsTokenContract>(_session.ClaimsToken) : null;
            if (claims != null)
            {
                _renewal.Change(TimeSpan.FromTicks(Math.Max(0, (Left(claims) - RenewalLead).Ticks)), Timeout.InfiniteTimeSpan);
            }

            _onCall(error == null ? call.Method : $"{call.Method} error {error}");
            Send(error == null
                ? new RpcMessageContract { Result = true, Id = call.Id }
                : new RpcMessageContract { Error = new RpcErrorContract { Code = error.Value, Message = $"{call.Method} refused" }, Id = call.Id });
        }

        /// <summary>
        /// Null when the given tokens are good; a login must bring both the claims and the
        /// entitlement token, an update only those it changes.
        /// </summary>
        private int? Check(AuthTokenContract tokens, bool login)
        {
            if (login || tokens.ClaimsToken != null)
            {
                var claims = _authority.ReadToken<ClaimsTokenContract>(tokens.ClaimsToken);
                if (claims == null)
                {
                    return ClaimsTokenInvalid;
                }

                if (StandInAuthority.HasPassed(claims.Expires))
                {
                    return ClaimsTokenExpired;
                }
            }

            if (login || tokens.EntitlementToken != null)
            {
                var entitlement = _authority.ReadToken<EntitlementTokenContract>(tokens.EntitlementToken);
                if (entitlement == null)
                {
                    return EntitlementTokenInvalid;
                }

                if (StandInAuthority.HasPassed(entitlement.Expires))
                {
                    return EntitlementTokenExpired;
                }
            }

            return null;
        }

        private void AnnounceRenewal()
        {
            var claims = _authority.ReadToken<ClaimsTokenContract>(_session?.ClaimsToken);
            var left = (long)Math.Max(0, Left(claims).TotalSeconds);
            try
            {
                Notify("on_token_renewal_notification", new JObject { { "id", claims?.TokenId }, { "timeLeft", left } });
                Log.Info($"[Gateway] claims token {claims?.TokenId} ends in {left} s: renewal asked");
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                Log.Debug($"[Gateway] renewal not asked: {e.Message}");
            }
        }

        private static TimeSpan Left(ClaimsTokenContract claims)
        {
            return DateTime.TryParse(claims?.Expires, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var expires)
                ? expires - DateTime.UtcNow
                : TimeSpan.Zero;
        }

        private void Send(RpcMessageContract message)
        {
            var json = Encoding.ASCII.GetBytes(Serializer.ToJson(message));
            var payload = new byte[1 + json.Length];
            payload[0] = Uncompressed;
            json.CopyTo(payload, 1);
            Write(JsonRpc, payload);
        }

        private void Write(byte subtype, byte[] payload)
        {
            if (payload.Length > ushort.MaxValue)
            {
                throw new ArgumentException($"A control frame holds at most {ushort.MaxValue} bytes, not {payload.Length}.");
            }

            var frame = new byte[4 + payload.Length];
            frame[0] = ControlFrame;
            frame[1] = subtype;
            frame[2] = (byte)(payload.Length >> 8);
            frame[3] = (byte)payload.Length;
            payload.CopyTo(frame, 4);
            lock (_writeLock)
            {
                _stream.Write(frame);
                _stream.Flush();
            }
        }
    }
}
