/*
 * Keeps one VPN site's tunnel to a gateway and carries its control traffic. Connect picks a
 * gateway by weight and app-health counts, opens a TLS or DTLS tunnel through OpenSslWrapper,
 * replays cached login tokens and reports the site's status to the ProxyTunDevice. Incoming
 * control packets start with a 4-byte header: type, subtype, then a 16-bit big-endian payload
 * length. HandleControlPacket reads them to answer pings, forward JSON-RPC text to the device,
 * turn ROUTES records into dynamic routes, reassemble fragments and ask the device to reconnect
 * when another gateway reports fewer unhealthy apps. SendTo packs outgoing JSON-RPC into control
 * packets, compressing long ones and fragmenting any whose length overflows the 16-bit field. The
 * handlers read _currentVpnGateway, so they expect Connect to have picked a gateway first.
 */
namespace Shared.Proxy
{
    using global::Shared.Client.Spa;
    using global::Shared.Openssl;
    using global::Shared.Utility.Url;
    using global::Shared.Utility.Version;
    using global::Shared.Vpn;
    using global::Shared.Debug;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Runtime.Serialization;
    using System.Text;

    /// <summary>
    /// Communicate directly with the gateway.
    /// </summary>
    [DataContract]
    public class VpnProxySite
    {
        #region Private Fields

        /**
         * Control messages are not treated as VPN protocol messages 
         * because OpenSSL BIO does not handle them.
         */
        private const int CTRL_MSG_HDR_SIZE = 4;
        /// <summary>
        /// Size of the compression byte that follows the header in JSONRPC, ROUTES and reassembled
        /// packets.
        /// </summary>
        private const int CTRL_COMPRESSION_HDR_SIZE = 1;
        /// <summary>
        /// Fragment header after the control header: original subtype (1 byte), compression (1
        /// byte), then a big-endian 32-bit count of bytes still to come after this fragment.
        /// </summary>
        private const int CTRL_FRAGMENT_HDR_SIZE = 6;
        /// <summary>
        /// Largest control packet SendTo will send over DTLS, header included.
        /// </summary>
        private const int TLS_RECORD_SIZE = 16384;
        /// <summary>
        /// 65529, so a fragment's data plus its 6-byte fragment header still fits the 16-bit length
        /// field.
        /// </summary>
        private const int MAX_FRAGMENT_DATA_LEN = (65535 - CTRL_FRAGMENT_HDR_SIZE);
        /// <summary>
        /// 65539: the 4-byte header plus the largest 16-bit payload, which is the size of the
        /// buffer SendTo reuses for every outgoing fragment.
        /// </summary>
        private const int MAX_PACKET_SIZE = 65535 + CTRL_MSG_HDR_SIZE;
        /// <summary>
        /// First byte of every control packet SendTo builds and of each packet rebuilt from
        /// fragments; HandleControlPacket itself does not check this byte.
        /// </summary>
        private const byte VpnTypeCtrl    = 0xFA; // Control Message
        private const byte VpnSubTypeReady      = 0x00; // Control Message Subtype: "READY"
        private const byte VpnSubTypeStatistics = 0x01; // Control Message Subtype: "STATISTICS"
        private const byte VpnSubTypePing       = 0x02; // Control Message Subtype: "PING"
        private const byte VpnSubTypePong       = 0x03; // Control Message Subtype: "PONG"
        private const byte VpnSubTypeRulesInPlace = 0x04; // Control Message Subtype: "RULESINPLACE"
        private const byte VpnSubTypeRoutes        = 0x05; // Control Message Subtype: "ROUTES"
        private const byte VpnSubTypeIpStates      = 0x06; // Control Message Subtype: "IP"
        private const byte VpnSubTypeJsonRpc       = 0x07; // Control Message Subtype: "JSONRPC"
        private const byte VpnSubTypeFragment      = 0x08; // Control Message Subtype: "FRAGMENT"
        private const byte VpnSubTypeAppHealth     = 0x09; // Control Message Subtype: "APPHEALTH"
        /// <summary>
        /// Values of the compression byte; any other value makes JSONRPC and ROUTES handling drop
        /// the packet.
        /// </summary>
        private const byte Uncompressed = 0x00;
        private const byte ZlibCompression = 0x02;
        /// <summary>
        /// Address family bytes that open each ROUTES record; 0x04 is followed by 4 address bytes,
        /// 0x06 by 16.
        /// </summary>
        private const byte IpRouteInet4 = 0x04;
        private const byte IpRouteInet6 = 0x06;

        /// <summary>
        /// Gateway picked by the last Connect; the health handlers and SendTo's DTLS check read it,
        /// so it must be set before control traffic is handled.
        /// </summary>
        private Shared.Vpn.VpnGateway _currentVpnGateway;
        /// <summary>
        /// Hostname passed for the TLS connection, or empty when the gateway was given as a literal
        /// IP.
        /// </summary>
        private string _currentHost;
        private string _currentIP;
        private bool _tunnelRulesReady;
        /// <summary>
        /// IntPtr.Zero means no open tunnel; SendTo checks it before every write.
        /// </summary>
        private IntPtr _tunnelCtx = IntPtr.Zero;
        /// <summary>
        /// Dynamic routes currently announced to the device; UpdateDynamicRoutes replaces the list
        /// instead of editing it.
        /// </summary>
        private List<string> _dynamicRoutes = new List<string>();
        private ProxyTunDevice _tun;
        /// <summary>
        /// Protocol version the native layer reports after connecting; it is passed along with
        /// every Connected and Up status.
        /// </summary>
        private int _protocolVersion;

        // for control message fragmentation
        private byte[] _fragmentPacket;
        /// <summary>
        /// Bytes of fragment data gathered so far; 0 means no reassembly is in progress, so the
        /// next fragment starts a new message.
        /// </summary>
        private uint _fragmentPacketPos;
        /// <summary>
        /// Total fragment data expected, taken from the first fragment as its own size plus the
        /// remaining count it carries.
        /// </summary>
        private uint _fragmentTotalLength;
        /// <summary>
        /// Subtype and compression of the message being reassembled; later fragments must carry the
        /// same values.
        /// </summary>
        private byte _fragmentSubtype;
        private byte _fragmentCompression;
        // for caching and resending tokens on reconnect
        private string _entitlementToken;
        /// <summary>
        /// Tokens are kept from outgoing login or update-tokens messages; a null token is left out
        /// when they are resent.
        /// </summary>
        private string _claimsToken;
        private string _untrustedClaimsToken;
        /// <summary>
        /// Zero means no version has been seen, and ResendCachedTokens then omits the version
        /// field.
        /// </summary>
        private int _tokenVersion;
        #endregion

        /// <summary>
        /// Returns the current list object; because updates swap in a new list, a list fetched
        /// earlier stops reflecting later ROUTES messages.
        /// </summary>
        public List<string> DynamicRoutes { get { return _dynamicRoutes; } }

        #region Public Properties

        [DataMember]
        public string Name { get; }

        /// <summary>
        /// Gets the IP (v4) address.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Ip4 { get; }

        /// <summary>
        /// Gets the IP (v6) address.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Ip6 { get; }

        /// <summary>
        /// Gets the routes.
        /// </summary>
        [DataMember]
        public List<string> Routes { get; }
        [DataMember]
        public List<VpnGateway> Gateways { get; }
        /// <summary>
        /// Gets the excluded routes.
        /// </summary>
        [DataMember]
        public List<string> ExcludedRoutes { get; }

        /// <summary>
        /// Gets knock up sequences.
        /// </summary>
        [DataMember]
        public SpaConfigWithMode SpaConfigWithMode { get; }

        [DataMember]
        public bool EntitlementBasedRouting { get; }
        #endregion

        /// <summary>
        /// Starts at -1 and is set from outside; it identifies this site when dynamic routes are
        /// added to or removed from the device.
        /// </summary>
        [DataMember]
        public long ProxySiteId { get; set; }

        /// <summary>
        /// IntPtr.Zero whenever no tunnel is open, including right after CloseTunnel.
        /// </summary>
        public IntPtr TunnelContext => _tunnelCtx;

        #region Constructors
        /// <summary>
        /// Copies the site's configuration onto this object; the list properties are assigned by
        /// reference, so this object and the VpnSite share the same lists.
        /// </summary>
        public VpnProxySite(VpnSite site, ProxyTunDevice tun)
        {
            Name = site.Name;
            Ip4 = site.Ip4;
            Ip6 = site.Ip6;
            Routes = site.Routes;
            Gateways = site.Gateways;
            ExcludedRoutes = site.ExcludedRoutes;
            SpaConfigWithMode = site.SpaConfigWithMode;
            EntitlementBasedRouting = site.EntitlementBasedRouting;
            _tunnelRulesReady = false;
            ProxySiteId = -1;
            _tun = tun;
        }
        #endregion

        /// <summary>
        /// Turns a gateway hostname into one address string so the tunnel can connect by IP; it
        /// returns "" when resolution fails with a socket or I/O error.
        /// </summary>
        private string Lookup(string host)
        {
            // A literal IPv4 or IPv6 address is returned unchanged, which later makes Connect pass
            // an empty host name.
            if (IPAddress.TryParse(host, out var ip))
            {
                // Host is an ip address
                return host;
            }

            try
            {
                DNSLookup.Resolve(
                    host,
                    10,
                    out var entry
                );

                // return a random entry from the list
                Random rnd = new Random();
                // With several addresses for one name, picking at random spreads clients across
                // them rather than always using the first.
                return entry.AddressList[rnd.Next(0, entry.AddressList.Count())].ToString();
            }
            catch (System.Net.Sockets.SocketException e)
            {
                OpenSslWrapper.shim_log_device($"lookup of {host} failed: {e.Message}");
            }
            catch (AggregateException e)
            {
                // Handle marks only inner SocketExceptions as handled; if any other inner
                // exception is present, Handle throws a new AggregateException holding those,
                // which leaves this method.
                e.Handle(ex =>
                {
                    if (ex is System.Net.Sockets.SocketException)
                    {
                        OpenSslWrapper.shim_log_device($"lookup of {host} failed: {ex.Message}");
                        return true;
                    }
                    return false;
                });
            }
            catch (System.IO.IOException e)
            {
                OpenSslWrapper.shim_log_device($"lookup of {host} failed: {e.Message}");
            }

            // Reached only after a logged failure; Connect then uses "" as the IP and the real
            // hostname as the host.
            return "";
        }

        /// <summary>
        /// Called by SendTo on outgoing JSON-RPC so the tokens sent in login or update-tokens
        /// requests can be replayed after a reconnect.
        /// </summary>
        private void UpdateCachedTokens(string msg)
        {
            try
            {
                dynamic json = Newtonsoft.Json.JsonConvert.DeserializeObject(msg);
                var method = (string)json["method"];
                Log.Debug($"UpdateCachedTokens: method: {method}");
                // Other methods leave the cache untouched.
                if (method != "login" && method != "update-tokens")
                    return;
                
                var tokens = json["params"];
                // The ?? keeps the earlier token when a message omits one, so an update-tokens
                // call carrying only claimsToken leaves the cached entitlementToken in place.
                _entitlementToken = (string)tokens["entitlementToken"] ?? _entitlementToken;
                _claimsToken = (string)tokens["claimsToken"] ?? _claimsToken;
                _untrustedClaimsToken = (string)tokens["untrustedClaimsToken"] ?? _untrustedClaimsToken;
                // The version changes only when the message carries one.
                if (tokens["version"] != null)
                    _tokenVersion = (int)tokens["version"];
                Log.Debug("UpdateCachedTokens: updated");
            } catch (Exception e)
            {
                Log.Debug("UpdateCachedTokens, got exception: " + e.ToString());
            }
        }

        /// <summary>
        /// Connect calls this after each successful tunnel open to log the new session in again
        /// with the last tokens sent.
        /// </summary>
        private void ResendCachedTokens()
        {
            Log.Debug("ResendCachedTokens");
            JObject json = new JObject();
            if (_entitlementToken != null)
            {
                json.Add("entitlementToken", _entitlementToken);
            }
            if (_claimsToken != null)
            {
                json.Add("claimsToken", _claimsToken);
            }
            if (_untrustedClaimsToken != null)
            {
                json.Add("untrustedClaimsToken", _untrustedClaimsToken);
            }
            // Nothing is sent when no token has been cached, such as before the first login or
            // after Logout.
            if (json.Count > 0)
            {
                if (_tokenVersion > 0)
                    json.Add("version", _tokenVersion);
                JObject jsonMsg = new JObject();
                jsonMsg.Add("jsonrpc", "2.0");
                jsonMsg.Add("method", "login");
                jsonMsg.Add("params", json);
                // Fixed request id that every replayed login uses.
                jsonMsg.Add("id", 13377331);
                // cache is false so this message is not parsed back into the cache it came from.
                SendTo(jsonMsg.ToString(), false);
            }
        }

        /// <summary>
        /// Logout calls this so the next Connect does not log in again with the old tokens.
        /// </summary>
        private void ResetCachedTokens()
        {
            _entitlementToken = null;
            _claimsToken = null;
            _untrustedClaimsToken = null;
            _tokenVersion = 0;
        }

        /// <summary>
        /// Weighted random choice among gateways that have not failed within the last 30 seconds
        /// and whose AppsUnhealthy equals the lowest count across all gateways.
        /// </summary>
        private VpnGateway PickGateway()
        {
            // The minimum is taken over every gateway, including ones still inside their 30-second
            // dead window.
            var minUnhealthy = Gateways.Min(gw => gw.AppsUnhealthy);
            int totalWeight = 0;
            foreach (var gw in Gateways)
            {
                // A gateway whose DeadAt is DateTime.MinValue, as Connect sets it, always passes
                // this test.
                if ((DateTime.Now.Subtract(gw.DeadAt).TotalSeconds >= 30))
                {
                    if (gw.AppsUnhealthy <= minUnhealthy)
                    {
                        totalWeight += gw.Weight;
                    }
                }
            }
            // Zero when no gateway is eligible or every eligible weight is zero, which falls
            // through to the fallback below.
            if (totalWeight > 0)
            {
                // Example: eligible weights 1 and 3 give a total of 4; roll 0 picks the first
                // (running total 1 > 0), rolls 1 to 3 pick the second (running total 4).
                var roll = (new Random()).Next(0, totalWeight);
                totalWeight = 0;
                // The second pass must apply the same filters as the first so the running totals
                // line up with the roll.
                foreach (var gw in Gateways)
                {
                    if ((DateTime.Now.Subtract(gw.DeadAt).TotalSeconds >= 30))
                    {
                        if (gw.AppsUnhealthy <= minUnhealthy)
                        {
                            totalWeight += gw.Weight;
                            if (totalWeight > roll)
                            {
                                return gw;
                            }
                        }
                    }
                }
            }
            // Nothing is healthy according to the algorithm, take some gateway
            VpnGateway result = null;
            if (minUnhealthy == 0) // None unhealthy, pick one with minimal downtime
            {
                // The comparison is strict, so among equal DeadAt values the first gateway in list
                // order wins.
                result = Gateways.Aggregate(result, (best, next) => (best == null || best.DeadAt > next.DeadAt) ? next : best, best => best);
            }
            else // At least one is unhealthy, pick someone with less unhealthy apps than others
            {
                // Reached when the lowest AppsUnhealthy is above zero; the strict comparison again
                // keeps the first of equal gateways.
                result = Gateways.Aggregate(result, (best, next) => (best == null || best.AppsUnhealthy > next.AppsUnhealthy) ? next : best, best => best);
            }
            return result;
        }

        /// <summary>
        /// Connect to the gateway.
        /// </summary>
        public SslErrorCode Connect(string p12, string ca)
        {
            // Clearing the chosen gateway's health counts and DeadAt lets a failure below be timed
            // from now and keeps stale reports out of later checks.
            _currentVpnGateway = PickGateway();
            _currentVpnGateway.AppsTotal = 0;
            _currentVpnGateway.AppsUnhealthy = 0;
            _currentVpnGateway.AppsHealthTime = DateTime.MinValue;
            _currentVpnGateway.DeadAt = DateTime.MinValue;
            _currentIP = Lookup(_currentVpnGateway.Hostname);
            // The hostname is passed only when lookup produced a different string; with a literal
            // IP the host is empty, and after a failed lookup it is the hostname with an empty IP.
            _currentHost = (_currentIP != _currentVpnGateway.Hostname) ? _currentVpnGateway.Hostname : "";
            Log.Info($"Connecting to Site '{Name}' using {_currentHost}:{_currentVpnGateway.Port} ({_currentIP}) " +
                $"with {_currentVpnGateway.Protocol}.");
            _tunnelCtx = OpenSslWrapper.shim_connect(
                _currentHost,
                _currentIP,
                _currentVpnGateway.Port,
                30,
                true,
                (_currentVpnGateway.Protocol.Equals("dtls")),
                p12,
                ca,
                SpaConfigWithMode?.Mode.ToLower(),
                SpaConfigWithMode?.Name,
                SpaConfigWithMode?.Key,
                ApplicationVersion.Current().Version,
                out var error
            );

            // A failed connect stamps DeadAt, which removes the gateway from PickGateway for 30
            // seconds and from CheckAppHealth comparisons for 120 seconds.
            if (_tunnelCtx == IntPtr.Zero)
            {
                _currentVpnGateway.DeadAt = DateTime.Now;
                _tun.SetSiteStatus(Name, null, null, null, TunSiteStatus.Down, error.error_code, 0);
                Log.Info($"Connection to {_currentHost} ({_currentIP}) failed with {error.error_code}.");
                return error.error_code;
            }

            // Read before the Connected status so the status carries the version.
            _protocolVersion = OpenSslWrapper.shim_get_protocol_version(_tunnelCtx);
            // Tokens are resent before the device is told the site is Connected.
            ResendCachedTokens();

            _tun.SetSiteStatus(Name, _currentVpnGateway.Id, _currentHost, _currentIP,
                               TunSiteStatus.Connected, SslErrorCode.NO_ERROR, _protocolVersion);
            Log.Info($"Connection opened with {_currentHost} ({_currentIP})");
            // Returns the code the native call reported even on success.
            return error.error_code;
        }

        /// <summary>
        /// Only clears the cached tokens; the tunnel stays open until CloseTunnel.
        /// </summary>
        public void Logout()
        {
            if (_tunnelCtx != IntPtr.Zero)
            {
                Log.Info($"Loging out from Site '{Name}'");
            }
            ResetCachedTokens();
        }

        /// <summary>
        /// Safe to call repeatedly: with no tunnel it only resets the rules flag and, if asked,
        /// reports the site Down.
        /// </summary>
        public void CloseTunnel(bool sendStatus = true)
        {
            if (sendStatus)
                _tun.SetSiteStatus(Name, null, null, null, TunSiteStatus.Down, SslErrorCode.NO_ERROR, 0);
            _tunnelRulesReady = false;
            if (_tunnelCtx == IntPtr.Zero)
                return;

            Log.Info($"Closing VpnTunnel from Site '{Name}'");
            // _tunnelCtx is cleared before the disconnect so SendTo sees IntPtr.Zero and fails
            // cleanly instead of writing to a handle being released.
            var ctx = _tunnelCtx;
            _tunnelCtx = IntPtr.Zero;
            OpenSslWrapper.shim_disconnect(ctx);
        }

        /// <summary>
        /// Takes a 4-byte address and rejects any route to 0.x, loopback, the broadcast address,
        /// multicast or link-local, so those never reach the device.
        /// </summary>
        static bool IsIP4Routeable(byte[] addr)
        {
            if (addr[0] == 0x00 || // 0.0.0.0
                addr[0] == 0x7f || // 127.0.0.0/8 RFC 3330
                (addr[0] == 0xff && addr[1] == 0xff && addr[2] == 0xff && addr[3] == 0xff) || // 255.255.255.255
                (addr[0] & 0xf0) == 0xe0 || // 224.0.0.0/4   RFC 3171
                (addr[0] == 0xa9 && addr[1] == 0xfe)) // 169.254.0.0/16 RFC 3927 APIPA
                return false;
            return true;
        }

        /// <summary>
        /// Takes a 16-byte address and rejects multicast, link-local, the documentation prefix and
        /// 2002::/16, then the unspecified and loopback addresses.
        /// </summary>
        static bool IsIP6Routeable(byte[] addr)
        {
            if (addr[0] == 0xff || // ff00::/8 RFC 4291
                (addr[0] == 0xfe && (addr[1] & 0xc0) == 0x80) || // fe80::/10 RFC 4291
                (addr[0] == 0x20 && ((addr[1] == 0x01 && addr[2] == 0x0d && addr[3] == 0xb8) || addr[1] == 0x02))) // 2001:db8::/32 RFC 3849, 2002::/16
                return false;
            int i = 0;
            // Finds the first nonzero byte; all zeros is ::, and only byte 15 set to 1 is ::1.
            for (i = 0; i < 16; i++)
            {
                if (addr[i] != 0)
                    break;
            }
            if (i == 16 || (i == 15 && addr[15] == 1)) // unspecified or loopback
                return false;
            return true;
        }

        /// <summary>
        /// Process a control message received from the vpn gateway.
        /// </summary>
        /// <param name="checkHeader">Indicates if the TLV header must be checked.</param>
        public void HandleControlPacket(byte[] packet, int len, bool checkHeader = false)
        {
            if (len < CTRL_MSG_HDR_SIZE)
            {
                return;
            }

            int payload;
            if (checkHeader)
            {
                // With checkHeader the big-endian length must match exactly: a 10-byte packet must
                // carry 00 06 in bytes 2 and 3.
                payload = packet[2] * 256 + packet[3];
                if (CTRL_MSG_HDR_SIZE + payload != len)
                {
                    Log.Info("Invalid control packet.");
                    return;
                }
            }
            else
            {
                // Reassembled packets come in with checkHeader false because their length bytes
                // are zeroed and they may be longer than 16 bits can count.
                payload = len - CTRL_MSG_HDR_SIZE;
            }
            var type = packet[1];

            switch (type)
            {
                case VpnSubTypeReady:
                    {
                        Log.Debug("READY");
                        // READY is the point at which the site is reported Up, after the earlier
                        // Connected status.
                        _tun.SetSiteStatus(Name, _currentVpnGateway.Id, _currentHost, _currentIP, 
                                           TunSiteStatus.Up, SslErrorCode.NO_ERROR, _protocolVersion);
                        break;
                    }

                case VpnSubTypePing:
                    {
                        Log.Debug("PING");

                        // Overwrite the Ping command with PONG
                        packet[1] = VpnSubTypePong;

                        // Return the Pong immediately
                        OpenSslWrapper.shim_write(_tunnelCtx, packet, len, 0);
                        Log.Debug("sent PONG back");

                        break;
                    }

                case VpnSubTypePong:
                    {   // this should be handled in the SSLConnector...
                        Log.Debug("PONG");
                        break;
                    }

                case VpnSubTypeRulesInPlace:
                    {
                        Log.Debug("RULES");
                        if ( _tunnelRulesReady == false )
                        {
                            // The initial rule is in place. Ready for use.
                            _tunnelRulesReady = true;
                        }

                        break;
                    }
                case VpnSubTypeJsonRpc:
                    {
                        Log.Debug("JSONRPC");
                        // Payload counts the compression byte, so zero means not even that byte
                        // arrived.
                        if (payload <= 0)
                        {
                            Log.Debug("Empty JSONRPC Packet.");
                            break;
                        }

                        var compression = packet[4];
                        Log.Debug($"Compression: {compression}");
                        var pMsg = packet;
                        var iMsg = 5;
                        // Removes the compression byte from the count, leaving only message bytes
                        // starting at offset 5.
                        payload--;
                        if (compression == Uncompressed)
                        {
                            // Route to the SDP
                        }
                        else if (compression == ZlibCompression)
                        {
                            Log.Debug($"got compressed sendto");
                            // The unpack target is 64 times the compressed size; a negative result
                            // from shim_unpack drops the message.
                            var unpacked = new byte[payload * 64];
                            payload = OpenSslWrapper.shim_unpack(compression, pMsg, iMsg, payload, unpacked, unpacked.Length);
                            if (payload < 0)
                            {
                                Log.Debug($"Failed to unpack sendto");
                                break;
                            }
                            pMsg = unpacked;
                            iMsg = 0;
                        }
                        else
                        {
                            Log.Debug($"Unsupported compression type");
                            break;
                        }

                        // The device receives the text under this site's name; bytes are read as
                        // ASCII.
                        _tun.SendTo(Name, Encoding.ASCII.GetString(pMsg, iMsg, payload));
                        break;
                    }
                case VpnSubTypeRoutes: {
                        Log.Debug("ROUTES");
                        if (payload <= 0)
                        {
                            Log.Debug("Empty ROUTES Packet.");
			    break;
                        }
                        // Route updates are ignored unless the site uses entitlement-based
                        // routing, so dynamic routes stay as they were.
                        if (!EntitlementBasedRouting)
                            break;

                        var compression = packet[4];
                        Log.Debug($"Compression: {compression}");

                        var pMsg = packet;
                        var iMsg = 5;
                        // Message length without the compression byte.
                        var msgLen = payload - 1;
                        if (compression == Uncompressed)
                        {
                            // Route to the SDP
                        }
                        else if (compression == ZlibCompression)
                        {
                            Log.Debug($"got compressed routes");
                            var unpacked = new byte[msgLen * 64];
                            msgLen = OpenSslWrapper.shim_unpack(compression, pMsg, iMsg, msgLen, unpacked, unpacked.Length);
                            if (msgLen < 0)
                            {
                                Log.Debug($"Failed to unpack routes");
                                break;
                            }
                            pMsg = unpacked;
                            iMsg = 0;
                        }
                        else
                        {
                            Log.Debug($"Unsupported compression type");
                            break;
                        }

                        var newRoutes = new List<string>();
                        var msgEnd = iMsg + msgLen;
                        // Stops the parser from running past the buffer if the length claims more
                        // bytes than exist.
                        if (msgEnd > pMsg.Length)
                        {
                            msgEnd = pMsg.Length;
                        }
                        while (iMsg < msgEnd)
                        {
                            if (iMsg + 2 > msgEnd)
                            {
                                Log.Debug($"Truncated route");
                                break;
                            }
                            byte af = pMsg[iMsg];
                            int bits = pMsg[iMsg + 1];
                            iMsg += 2;

                            string newRoute = null;
                            // Prefix lengths above 32 for IPv4 or above 128 for IPv6 fall to the
                            // illegal-family branch and stop parsing.
                            if (af == IpRouteInet4 && bits < 33)
                            {
                                if (iMsg + 4 > msgEnd)
                                {
                                    Log.Debug($"Truncated route");
                                    break;
                                }
                                var ip = new byte[4];
                                Array.Copy(pMsg, iMsg, ip, 0, 4);
                                // Records are skipped but still consumed when the site has no
                                // address in that family, the prefix is /0 or the address is not
                                // routable.
                                if (Ip4 != null && bits > 0 && IsIP4Routeable(ip))
                                {
                                    var address = new IPAddress(ip);
                                    newRoute = address + "/" + bits;
                                }
                                iMsg += 4;
                            }
                            else if (af == IpRouteInet6 && bits < 129)
                            {
                                if (iMsg + 16 > msgEnd)
                                {
                                    Log.Debug($"Truncated route");
                                    break;
                                }
                                var ip = new byte[16];
                                Array.Copy(pMsg, iMsg, ip, 0, 16);
                                if (Ip6 != null && bits > 0 && IsIP6Routeable(ip))
                                {
                                    var address = new IPAddress(ip);
                                    newRoute = address + "/" + bits;
                                }
                                iMsg += 16;
                            }
                            else
                            {
                                // Parsing stops here, but the routes gathered so far are still
                                // applied below, so routes after the bad record are treated as
                                // removed.
                                Log.Debug($"Got illegal address family");
                                break;
                            }
                            // Duplicate routes in one message are added once.
                            if (newRoute != null && !newRoutes.Exists(x => x.Equals(newRoute)))
                            {
                                newRoutes.Add(newRoute);
                                Log.Debug($"Got dynamic route: {newRoute}");
                            }
                        }
                        UpdateDynamicRoutes(newRoutes);
                        break;
                    }
                case VpnSubTypeFragment: {
                        // A fragment needs its 6-byte fragment header plus at least one data byte;
                        // anything shorter also aborts any reassembly in progress.
                        if (payload <= CTRL_FRAGMENT_HDR_SIZE)
                        {
                            Log.Debug("Too short fragment");
                            _fragmentPacketPos = 0;
                            _fragmentPacket = null;
                            break;
                        }

                        // Bytes still to come after this fragment, read big-endian from bytes 6 to
                        // 9.
                        var fragInfo = GetUInt32(packet, 6);
                        var fragSize = (uint)(payload - CTRL_FRAGMENT_HDR_SIZE);
                        // Computed in 64 bits so a large remaining count cannot wrap when this
                        // fragment's size is added.
                        var fragRemaining = (ulong)fragInfo + fragSize;

                        if (_fragmentPacketPos == 0)
                        {
                            // The total plus the 5-byte prefix must fit a .NET array, so the limit
                            // is int.MaxValue minus 5.
                            if (fragRemaining > (ulong)(int.MaxValue - CTRL_MSG_HDR_SIZE - CTRL_COMPRESSION_HDR_SIZE))
                            {
                                Log.Debug("Fragmented packet too large");
                                _fragmentPacket = null;
                                break;
                            }
                            _fragmentSubtype = packet[4];
                            _fragmentCompression = packet[5];
                            _fragmentTotalLength = (uint)fragRemaining;
                            // The first buffer only holds this fragment; it is grown as more
                            // arrive, so a claimed total does not allocate memory up front.
                            _fragmentPacket = new byte[CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE + fragSize];
                        }
                        else if ( packet[4] != _fragmentSubtype ||
                                  packet[5] != _fragmentCompression ||
                                  (ulong)(_fragmentTotalLength - _fragmentPacketPos) != fragRemaining)
                        {
                            Log.Debug("Out of order fragment");
                            _fragmentPacketPos = 0;
                            _fragmentPacket = null;
                            break;
                        }

                        // grow the reassembly buffer as fragments arrive
                        long needed = CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE + (long)_fragmentPacketPos + fragSize;
                        if (_fragmentPacket.Length < needed)
                        {
                            // Doubling keeps the number of resizes low, and the cap stops the
                            // buffer from growing past the 5-byte prefix plus the total length.
                            long grown = Math.Max(needed, 2L * _fragmentPacket.Length);
                            Array.Resize(ref _fragmentPacket, (int)Math.Min(grown, CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE + (long)_fragmentTotalLength));
                        }

                        // Fragment data starts at byte 10, after the 4-byte control header and
                        // 6-byte fragment header, and is placed after the 5-byte prefix.
                        System.Array.Copy(packet, 6 + 4, _fragmentPacket, CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE + _fragmentPacketPos, fragSize);
                        _fragmentPacketPos += fragSize;

                        // Example: 100000 bytes sent as 65529 with remaining 34471, then 34471
                        // with remaining 0; the second passes the order check (100000 − 65529 =
                        // 34471) and completes the message.
                        if (_fragmentPacketPos == _fragmentTotalLength)
                        {
                            // complete, process the control packet
                            _fragmentPacket[0] = VpnTypeCtrl;
                            _fragmentPacket[1] = _fragmentSubtype;
                            _fragmentPacket[2] = _fragmentPacket[3] = 0;
                            _fragmentPacket[4] = _fragmentCompression;
                            // The rebuilt packet is handled as if it arrived whole; its payload is
                            // the compression byte plus the data, so a JSONRPC message goes
                            // through the normal JSONRPC path.
                            HandleControlPacket(_fragmentPacket, (int)(CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE + _fragmentTotalLength), false);
                            // State is cleared after handling, so a nested call sees no reassembly
                            // in progress.
                            _fragmentPacketPos = 0;
                            _fragmentPacket = null;
                        }
                        break; }
                case VpnSubTypeAppHealth:
                    {
                        // With a single gateway there is nothing to switch to, so health reports
                        // are ignored.
                        if (Gateways.Count <= 1)
                            break;

                        // Payload 9 is byte 4, which is skipped, plus two big-endian 32-bit
                        // counts: total apps at offset 5 and unhealthy apps at offset 9.
                        if (payload == 9)
                        {
                            _currentVpnGateway.AppsTotal = GetUInt32(packet, 5);
                            _currentVpnGateway.AppsUnhealthy = GetUInt32(packet, 9);
                            _currentVpnGateway.AppsHealthTime = DateTime.Now;
                            Log.Info($"[{_currentVpnGateway.Id}] Got AppHealth {_currentVpnGateway.AppsUnhealthy}/{_currentVpnGateway.AppsTotal}");
                            if (!CheckAppHealth())
                            {
                                // The device is asked to reconnect; a later Connect goes through
                                // PickGateway, which favours gateways with the fewest unhealthy
                                // apps.
                                _tun.ReconnectSite(this);
                            }
                        }
                        else
                        {
                            Log.Warn($"Bad apphealth message");
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Check whether it appears that the deaddrop is more active on other gateways than on current one
        /// </summary>
        public bool CheckAppHealth()
        {
            var now = DateTime.Now;

            // Clear out old AppsHealth reports because server might be reading it from elsewhere
            foreach(var gw in Gateways)
            {
                // Reports older than 600 seconds, the current gateway's included, are reset to
                // zero so old counts do not keep driving reconnects.
                if (gw.AppsHealthTime > DateTime.MinValue && (now.Subtract(gw.AppsHealthTime).TotalSeconds > 600))
                {
                    Log.Info($"[{gw.Id}] Reset AppHealth");
                    gw.AppsTotal = 0;
                    gw.AppsUnhealthy = 0;
                    gw.AppsHealthTime = DateTime.MinValue;
                }
            }
            foreach (var gw in Gateways)
            {
                // Only reconnect if deaddrop seems more healthy through some other gw that has not been dead recently
                if ((now.Subtract(gw.DeadAt).TotalSeconds > 120) && (gw.AppsUnhealthy < _currentVpnGateway.AppsUnhealthy))
                {
                    Log.Warn("Unhealthy gateway detected");
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Reads 4 bytes at pos as a big-endian unsigned integer; the caller must ensure pos + 3 is
        /// inside the buffer.
        /// </summary>
        private uint GetUInt32(byte[] buffer, int pos)
        {
            return (((uint)buffer[pos+0]) << 24 | ((uint)buffer[pos + 1]) << 16 | ((uint)buffer[pos + 2]) << 8 | ((uint)buffer[pos + 3]));
        }
        /// <summary>
        /// Compares the new dynamic routes with the previous set and sends only the differences to
        /// the device; routes that are also static Routes are never added or removed here.
        /// </summary>
        private void UpdateDynamicRoutes(List<string> routes)
        {
            foreach (var route in _dynamicRoutes)
            {
                if (!routes.Exists(x => x.Equals(route)) && !Routes.Exists(x => x.Equals(route)))
                {
                    Log.Debug($"Route {route} was removed, removing from SdpProxy");
                    _tun.RemoveSiteRoute(ProxySiteId, route);
                }
            }
            foreach (var route in routes)
            {
                if (!_dynamicRoutes.Exists(x => x.Equals(route)) && !Routes.Exists(x => x.Equals(route)))
                {
                    Log.Debug($"Route {route} was added, updating in SdpProxy");
                    _tun.AddSiteRoute(ProxySiteId, route);
                }
            }
            // The new list replaces the old one, so the next update compares against exactly what
            // this message carried.
            _dynamicRoutes = routes;
        }
        /// <summary>
        /// Wraps a JSON-RPC string in a control packet and writes it to the tunnel; returns true
        /// only when every byte was written, and false when no tunnel is open.
        /// </summary>
        public bool SendTo(string msg, bool cache = true)
        {
            if (cache)
                UpdateCachedTokens(msg);
            // Bytes are taken as ASCII, matching how incoming JSONRPC text is decoded.
            byte[] msgBytes = Encoding.ASCII.GetBytes(msg);
            int msgLen = msgBytes.Length;
            // 250 7 2-bytes-packet-len compression; prepare packet

            byte[] packet = new byte[CTRL_MSG_HDR_SIZE+CTRL_COMPRESSION_HDR_SIZE+msgLen];
            packet[0] = VpnTypeCtrl;
            packet[1] = VpnSubTypeJsonRpc;
            packet[4] = Uncompressed;

            Buffer.BlockCopy(msgBytes, 0, packet, CTRL_MSG_HDR_SIZE+CTRL_COMPRESSION_HDR_SIZE, msgLen);
            // Messages over 100 bytes are packed into the packet right after the compression byte
            // with room for no more than the original size; a result of zero or less leaves it
            // uncompressed.
            if (msgLen > 100)
            {
                var packed = OpenSslWrapper.shim_pack(ZlibCompression, msgBytes, msgLen, packet, 5, msgLen);
                if (packed > 0)
                {
                    msgLen = packed;
                    packet[4] = ZlibCompression;
                }
            }

            // From here msgLen counts the compression byte as part of the payload.
            msgLen += CTRL_COMPRESSION_HDR_SIZE;
            bool ok = false;
            // Example: a 20000-byte payload over DTLS gives 20004 > 16384 and the message is
            // refused before anything is written.
            if ( msgLen + CTRL_MSG_HDR_SIZE > TLS_RECORD_SIZE && _currentVpnGateway.Protocol.Equals("dtls") )
            {
                // UDP packet cannot exceed TLS_RECORD_SIZE, can't use fragmentation as peer needs to flush packet to process it
                Log.Debug($"Packet size too large for DTLS: {msgLen + CTRL_MSG_HDR_SIZE}");
                return false;
            }

            // The 16-bit length field cannot hold this payload, so the message is sent in
            // fragments.
            if (msgLen > 65535)
            {
                ok = true;
                // fragment control packet
                msgLen -= CTRL_COMPRESSION_HDR_SIZE;
                int pos = 0;
                byte[] fragmentPacket = new byte[MAX_PACKET_SIZE];
                while (pos < msgLen)
                {
                    fragmentPacket[0] = VpnTypeCtrl;
                    fragmentPacket[1] = VpnSubTypeFragment;
                    int fragLen = msgLen - pos;
                    // Example: 100000 bytes give a first fragment of 65529 with remaining 34471,
                    // length field FF FF, then 34471 with remaining 0.
                    if (fragLen > MAX_FRAGMENT_DATA_LEN)
                    {
                        fragLen = MAX_FRAGMENT_DATA_LEN;
                    }
                    fragmentPacket[2] = (byte) ((fragLen + CTRL_FRAGMENT_HDR_SIZE) / 256);
                    fragmentPacket[3] = (byte) ((fragLen + CTRL_FRAGMENT_HDR_SIZE) % 256);
                    fragmentPacket[4] = VpnSubTypeJsonRpc;
                    // The compression chosen above, so the receiver can unpack the whole message
                    // after reassembly.
                    fragmentPacket[5] = packet[4];
                    int rem = msgLen - pos - fragLen;
                    fragmentPacket[6] = (byte) ((rem >> 24) & 0xff);
                    fragmentPacket[7] = (byte) ((rem >> 16) & 0xff);
                    fragmentPacket[8] = (byte) ((rem >> 8) & 0xff);
                    fragmentPacket[9] = (byte) (rem & 0xff);
                    Array.Copy(packet, CTRL_MSG_HDR_SIZE+CTRL_COMPRESSION_HDR_SIZE+pos, fragmentPacket, CTRL_MSG_HDR_SIZE+CTRL_FRAGMENT_HDR_SIZE, fragLen);
                    // A closed tunnel or short write stops sending; fragments already written stay
                    // sent and the method returns false.
                    if ( _tunnelCtx == IntPtr.Zero ||
                         OpenSslWrapper.shim_write(_tunnelCtx, fragmentPacket, CTRL_MSG_HDR_SIZE+CTRL_FRAGMENT_HDR_SIZE+fragLen, 0)
                            != CTRL_MSG_HDR_SIZE+CTRL_FRAGMENT_HDR_SIZE+fragLen)
                    {
                        ok = false;
                        break;
                    }
                    pos += fragLen;
                }
            }
            else
            {
                // The length field includes the compression byte; a 50-byte message gives payload
                // 51 (00 33) and a 55-byte write.
                packet[2] = (byte)((msgLen) / 256);
                packet[3] = (byte)((msgLen) % 256);
                ok = (_tunnelCtx == IntPtr.Zero ? -1 : OpenSslWrapper.shim_write(_tunnelCtx, packet, CTRL_MSG_HDR_SIZE+msgLen, 0)) == CTRL_MSG_HDR_SIZE + msgLen;
            }
            return ok;
        }
    }
}
