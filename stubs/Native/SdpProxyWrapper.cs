// Stand-in for the native SDP proxy library that ProxyTunDevice calls
// through SdpProxyWrapper, written from its callers in src. It has no data plane: it opens no
// HTTP proxy and no PAC server (so it never reports a PAC URL) and carries no traffic. It keeps
// the gateways, routes and DNS settings it is given in memory, reads each registered tunnel
// (through OpenSslWrapper), hands every control frame (0xFA) to the tunnel's control callback and
// reports a closed tunnel through its close callback. Any other frame ends the reading of that
// tunnel, as its framing is not known here. sdp_proxy_run blocks until sdp_proxy_stop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Shared.Openssl;

namespace Shared.Proxy
{
    /// <summary>
    /// The sdp_proxy_* calls on proxies held by handle. Callbacks run on the tunnel's reader
    /// thread; an exception from one is reported through the error callback instead of ending the
    /// process.
    /// </summary>
    public static class SdpProxyWrapper
    {
        public delegate void VpnCtrlCallback(long id, IntPtr buf, int len, IntPtr param);

        public delegate void VpnCloseCallback(long id, IntPtr param);

        public delegate void ProxyLogCallback(string message, int level);

        public delegate void ProxyErrorCallback(string message, IntPtr param);

        public delegate void ProxyPacCallback(string pacUrl);

        private const byte ControlFrame = 0xFA;
        private const int FrameHeaderSize = 4;
        private const int ReadSize = 16384;
        private const int InfoLevel = 3;
        private const int DebugLevel = 2;

        private static readonly ConcurrentDictionary<IntPtr, SdpProxy> Proxies = new ConcurrentDictionary<IntPtr, SdpProxy>();

        private static long _lastHandle;

        public static IntPtr sdp_proxy_new()
        {
            var handle = new IntPtr(Interlocked.Increment(ref _lastHandle));
            Proxies[handle] = new SdpProxy();
            return handle;
        }

        public static void sdp_proxy_set_listen_host(IntPtr proxy, string host)
        {
            With(proxy, p => p.ListenHost = host);
        }

        public static void sdp_proxy_set_pac_listen_host(IntPtr proxy, string host)
        {
            With(proxy, p => p.PacListenHost = host);
        }

        public static void sdp_proxy_set_listen_port_range(IntPtr proxy, ushort firstPort, sbyte count)
        {
            With(proxy, p => p.ListenPorts = (firstPort, count));
        }

        public static void sdp_proxy_set_pac_listen_port_range(IntPtr proxy, ushort firstPort, sbyte count)
        {
            With(proxy, p => p.PacListenPorts = (firstPort, count));
        }

        /// <summary>
        /// Messages below level are not passed on.
        /// </summary>
        public static void sdp_proxy_set_logcallback(IntPtr proxy, ProxyLogCallback callback, int level)
        {
            With(proxy, p =>
            {
                p.LogCallback = callback;
                p.LogLevel = level;
            });
        }

        public static void sdp_proxy_set_errorcallback(IntPtr proxy, ProxyErrorCallback callback, IntPtr param)
        {
            With(proxy, p =>
            {
                p.ErrorCallback = callback;
                p.ErrorParam = param;
            });
        }

        /// <summary>
        /// Kept, but never called: this stand-in serves no PAC script.
        /// </summary>
        public static void sdp_proxy_set_paccallback(IntPtr proxy, ProxyPacCallback callback)
        {
            With(proxy, p => p.PacCallback = callback);
        }

        public static void sdp_proxy_set_current_pac_script(IntPtr proxy, string script)
        {
            With(proxy, p => p.CurrentPacScript = script);
        }

        public static void sdp_proxy_set_default_proxy(IntPtr proxy, string hostAndPort)
        {
            With(proxy, p => p.DefaultProxy = hostAndPort);
        }

        /// <summary>
        /// Blocks until sdp_proxy_stop; 0 then, -1 for an unknown handle.
        /// </summary>
        public static int sdp_proxy_run(IntPtr proxy)
        {
            if (!Proxies.TryGetValue(proxy, out var p))
            {
                return -1;
            }

            p.Log(InfoLevel, "running");
            p.Stopped.Wait();
            p.Log(InfoLevel, "stopped");
            return 0;
        }

        public static void sdp_proxy_stop(IntPtr proxy)
        {
            With(proxy, p => p.Stopped.Set());
        }

        public static void sdp_proxy_free(IntPtr proxy)
        {
            if (Proxies.TryRemove(proxy, out var p))
            {
                p.Reset();
                p.Stopped.Set();
            }
        }

        /// <summary>
        /// Drops every gateway with its routes, and the DNS settings. The tunnels stay open; they
        /// belong to the caller.
        /// </summary>
        public static void sdp_proxy_reset(IntPtr proxy)
        {
            With(proxy, p => p.Reset());
        }

        /// <summary>
        /// Registers a connected tunnel (an OpenSslWrapper handle) and starts reading it. Returns
        /// the gateway id, or -1 when the proxy or the tunnel is unknown.
        /// </summary>
        public static long sdp_proxy_add_gateway(IntPtr proxy, string name, string ip4, string ip6, IntPtr tunnel,
            VpnCtrlCallback ctrlCallback, IntPtr ctrlParam, VpnCloseCallback closeCallback, IntPtr closeParam)
        {
            if (!Proxies.TryGetValue(proxy, out var p) || tunnel == IntPtr.Zero)
            {
                return -1;
            }

            var gateway = new SdpGateway
            {
                Name = name,
                Ip4 = ip4,
                Ip6 = ip6,
                Tunnel = tunnel,
                CtrlCallback = ctrlCallback,
                CtrlParam = ctrlParam,
                CloseCallback = closeCallback,
                CloseParam = closeParam
            };
            lock (p.Lock)
            {
                gateway.Id = ++p.LastGatewayId;
                p.Gateways[gateway.Id] = gateway;
            }

            p.Log(InfoLevel, $"gateway {gateway.Id} '{name}' added (ip4 '{ip4}', ip6 '{ip6}')");
            new Thread(() => ReadTunnel(p, gateway)) {IsBackground = true, Name = $"SdpProxy gateway {gateway.Id}"}.Start();
            return gateway.Id;
        }

        /// <summary>
        /// Stops reading the gateway's tunnel without waiting, so it may be called from one of its
        /// callbacks. Its routes go with it.
        /// </summary>
        public static void sdp_proxy_del_gateway(IntPtr proxy, long id)
        {
            With(proxy, p =>
            {
                SdpGateway gateway;
                lock (p.Lock)
                {
                    if (!p.Gateways.Remove(id, out gateway))
                    {
                        return;
                    }

                    gateway.Removed = true;
                    p.Routes.RemoveAll(route => route.GatewayId == id);
                }

                p.Log(InfoLevel, $"gateway {id} removed");
            });
        }

        public static void sdp_proxy_add_route(IntPtr proxy, string address, string prefixBits, long id)
        {
            AddRoute(proxy, address, prefixBits, id, false);
        }

        public static void sdp_proxy_add_excluded_route(IntPtr proxy, string address, string prefixBits, long id)
        {
            AddRoute(proxy, address, prefixBits, id, true);
        }

        public static void sdp_proxy_del_route(IntPtr proxy, string address, string prefixBits, long id)
        {
            With(proxy, p =>
            {
                lock (p.Lock)
                {
                    p.Routes.RemoveAll(route => !route.Excluded && route.GatewayId == id && route.Address == address && route.PrefixBits == prefixBits);
                }

                p.Log(DebugLevel, $"route {address}/{prefixBits} of gateway {id} removed");
            });
        }

        public static void sdp_proxy_add_dns_server(IntPtr proxy, string ipv4)
        {
            With(proxy, p =>
            {
                lock (p.Lock)
                {
                    p.DnsServers.Add(ipv4);
                }
            });
        }

        public static void sdp_proxy_add_dns_search_domain(IntPtr proxy, string domain)
        {
            With(proxy, p =>
            {
                lock (p.Lock)
                {
                    p.DnsSearchDomains.Add(domain);
                }
            });
        }

        public static void sdp_proxy_setup_dns_rewriter(IntPtr proxy, string serversCsv, string domainsCsv)
        {
            With(proxy, p =>
            {
                lock (p.Lock)
                {
                    p.DnsRewriter = (serversCsv, domainsCsv);
                }
            });
        }

        private static void AddRoute(IntPtr proxy, string address, string prefixBits, long id, bool excluded)
        {
            With(proxy, p =>
            {
                bool known;
                lock (p.Lock)
                {
                    known = p.Gateways.ContainsKey(id);
                    if (known)
                    {
                        p.Routes.Add(new SdpRoute {Address = address, PrefixBits = prefixBits, GatewayId = id, Excluded = excluded});
                    }
                }

                if (!known)
                {
                    p.Error($"route {address}/{prefixBits} names unknown gateway {id}");
                    return;
                }

                p.Log(DebugLevel, $"{(excluded ? "excluded route" : "route")} {address}/{prefixBits} through gateway {id}");
            });
        }

        private static void With(IntPtr proxy, Action<SdpProxy> action)
        {
            if (Proxies.TryGetValue(proxy, out var p))
            {
                action(p);
            }
        }

        /// <summary>
        /// Splits the tunnel's bytes into frames until the tunnel ends or the gateway is removed;
        /// only an end the proxy was not told of is reported as a close.
        /// </summary>
        private static void ReadTunnel(SdpProxy proxy, SdpGateway gateway)
        {
            var received = new List<byte>();
            var buffer = new byte[ReadSize];
            while (!gateway.Removed)
            {
                var read = OpenSslWrapper.shim_read(gateway.Tunnel, buffer, buffer.Length, 0);
                if (read <= 0 || gateway.Removed)
                {
                    break;
                }

                received.AddRange(buffer.Take(read));
                while (!gateway.Removed && received.Count >= FrameHeaderSize)
                {
                    if (received[0] != ControlFrame)
                    {
                        proxy.Error($"gateway {gateway.Id} sent a frame of type {received[0]}; its tunnel is no longer read");
                        return;
                    }

                    var length = FrameHeaderSize + (received[2] << 8 | received[3]);
                    if (received.Count < length)
                    {
                        break;
                    }

                    var frame = received.GetRange(0, length).ToArray();
                    received.RemoveRange(0, length);
                    DeliverControlFrame(proxy, gateway, frame);
                }
            }

            if (gateway.Removed)
            {
                return;
            }

            proxy.Log(InfoLevel, $"tunnel of gateway {gateway.Id} closed");
            try
            {
                gateway.CloseCallback(gateway.Id, gateway.CloseParam);
            }
            catch (Exception e)
            {
                proxy.Error($"close callback of gateway {gateway.Id} failed: {e.Message}");
            }
        }

        private static void DeliverControlFrame(SdpProxy proxy, SdpGateway gateway, byte[] frame)
        {
            var memory = Marshal.AllocHGlobal(frame.Length);
            try
            {
                Marshal.Copy(frame, 0, memory, frame.Length);
                gateway.CtrlCallback(gateway.Id, memory, frame.Length, gateway.CtrlParam);
            }
            catch (Exception e)
            {
                proxy.Error($"control callback of gateway {gateway.Id} failed: {e.Message}");
            }
            finally
            {
                Marshal.FreeHGlobal(memory);
            }
        }

        private class SdpProxy
        {
            public readonly object Lock = new object();
            public readonly ManualResetEventSlim Stopped = new ManualResetEventSlim(false);
            public readonly Dictionary<long, SdpGateway> Gateways = new Dictionary<long, SdpGateway>();
            public readonly List<SdpRoute> Routes = new List<SdpRoute>();
            public readonly List<string> DnsServers = new List<string>();
            public readonly List<string> DnsSearchDomains = new List<string>();
            public (string Servers, string Domains) DnsRewriter;
            public string ListenHost;
            public string PacListenHost;
            public (ushort First, sbyte Count) ListenPorts;
            public (ushort First, sbyte Count) PacListenPorts;
            public string CurrentPacScript;
            public string DefaultProxy;
            public ProxyLogCallback LogCallback;
            public int LogLevel;
            public ProxyErrorCallback ErrorCallback;
            public IntPtr ErrorParam;
            public ProxyPacCallback PacCallback;
            public long LastGatewayId;

            public void Reset()
            {
                lock (Lock)
                {
                    foreach (var gateway in Gateways.Values)
                    {
                        gateway.Removed = true;
                    }

                    Gateways.Clear();
                    Routes.Clear();
                    DnsServers.Clear();
                    DnsSearchDomains.Clear();
                    DnsRewriter = (null, null);
                }

                Log(InfoLevel, "reset");
            }

            public void Log(int level, string message)
            {
                if (level >= LogLevel)
                {
                    LogCallback?.Invoke(message, level);
                }
            }

            public void Error(string message)
            {
                ErrorCallback?.Invoke(message, ErrorParam);
            }
        }

        private class SdpGateway
        {
            public long Id;
            public string Name;
            public string Ip4;
            public string Ip6;
            public IntPtr Tunnel;
            public VpnCtrlCallback CtrlCallback;
            public IntPtr CtrlParam;
            public VpnCloseCallback CloseCallback;
            public IntPtr CloseParam;
            public volatile bool Removed;
        }

        private class SdpRoute
        {
            public string Address;
            public string PrefixBits;
            public long GatewayId;
            public bool Excluded;
        }
    }
}
