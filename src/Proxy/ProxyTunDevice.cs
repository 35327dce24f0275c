using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Client.Logic.Components.TunDriver.Contracts;
using Shared.Debug;
using Shared.Openssl;
using Shared.Utility.Json;
using Shared.Vpn;

namespace Shared.Proxy
{

    public class ProxyTunDevice : ITunDevice
    {
        private VpnDeployment _vpnDeployment;
        private bool _redeploying;

        public event OnProxySiteStatusChangedDelegate OnSiteStatusChanged;

        public event OnProxyControlChannelMessageReceivedDelegate OnControlChannelMessageReceived;

        public event OnProxyControlChannelErrorReceivedDelegate OnControlChannelErrorReceived;

        private readonly Client.Logic.Components.Sites.Types.Sites _sites = new Client.Logic.Components.Sites.Types.Sites();
        private readonly Dictionary<string, VpnProxySite> _vpnProxySites = new Dictionary<string, VpnProxySite>();

        private System.Threading.Thread _sdpProxyThread;
        private readonly object _redeployLock = new object();
        private readonly IntPtr _proxyPtr = IntPtr.Zero;
        private static IProxyAutoConfig _proxyAutoConfig;
        private static OsProxyConfig _currentOsProxyConfig;

        private bool _keepConnecting = true;

        public ProxyTunDevice(IProxyAutoConfig proxyAutoConfig = null,string listenHost = "localhost", ushort listenPort = 3128, ushort listenPacScriptPort = 3198, sbyte maxListenPorts = 10)
        {
            // A normal handle keeps this instance alive while the native proxy holds its pointer
            // as the error callback parameter.
            GCHandle handle = GCHandle.Alloc(this);

            _proxyPtr = SdpProxyWrapper.sdp_proxy_new();
            SdpProxyWrapper.sdp_proxy_set_listen_host(_proxyPtr, listenHost);
            SdpProxyWrapper.sdp_proxy_set_pac_listen_host(_proxyPtr, listenHost);
            SdpProxyWrapper.sdp_proxy_set_listen_port_range(_proxyPtr, listenPort, maxListenPorts);
            SdpProxyWrapper.sdp_proxy_set_pac_listen_port_range(_proxyPtr, listenPacScriptPort, maxListenPorts);
            SdpProxyWrapper.sdp_proxy_set_logcallback(_proxyPtr, proxyLogCallback, (int) Log.Level);
            SdpProxyWrapper.sdp_proxy_set_errorcallback(_proxyPtr, proxyErrorCallback, GCHandle.ToIntPtr(handle));
            SdpProxyWrapper.sdp_proxy_set_paccallback(_proxyPtr, proxyPacCallback);
            _proxyRunning = false;

            _proxyAutoConfig = proxyAutoConfig ?? new NullProxyAutoConfig();
            _currentOsProxyConfig = _proxyAutoConfig.GetOsProxyConfig();

            // If the saved OS auto-config URL already points at this proxy's PAC port (for
            // example, left over from an earlier run), it is cleared. Otherwise Logout would
            // restore a URL that points back at this proxy.
            if (_currentOsProxyConfig.AutoConfigUrl.StartsWith($"http://{listenHost}:{listenPacScriptPort}/"))
            {
                _currentOsProxyConfig.AutoConfigUrl = "";
                _proxyAutoConfig.SetOsProxyConfig(_currentOsProxyConfig);
            }

            // The proxy gets the PAC script in effect before it takes over, so traffic that is not
            // tunnelled can still follow it.
            SdpProxyWrapper.sdp_proxy_set_current_pac_script(_proxyPtr, _currentOsProxyConfig.GetProxyAutoConfigScript());

            // An upstream default proxy is set only when the HTTP proxy is the single enabled
            // proxy. With several proxies, no one of them is chosen.
            if (_currentOsProxyConfig.HttpProxy.IsEnabled && _currentOsProxyConfig.TotalProxies == 1)
            {
                SdpProxyWrapper.sdp_proxy_set_default_proxy(_proxyPtr, $"{_currentOsProxyConfig.HttpProxy.Server}:{_currentOsProxyConfig.HttpProxy.Port}");
            }

            Log.Info("Running EvsaTix Sdp Proxy");
            _sdpProxyThread = new System.Threading.Thread(SdpProxyLoop)
            {
                IsBackground = true
            };
            _sdpProxyThread.Start();
        }

        /// <summary>
        /// The proxy is stopped and freed only if the run loop is still active. Join waits for
        /// sdp_proxy_run to return before the native object is freed.
        /// </summary>
        ~ProxyTunDevice()
        {
            if (_proxyRunning && _proxyPtr != IntPtr.Zero)
            {
                Log.Info("Stopping SdpProxy Loop Thread.");
                SdpProxyWrapper.sdp_proxy_stop(_proxyPtr);
                Log.Info("Waiting for SdpProxy loop thread to stop.");
                _sdpProxyThread.Join();
                SdpProxyWrapper.sdp_proxy_free(_proxyPtr);
                Log.Info("SdpProxy loop thread stopped.");
            }
        }

        /// <summary>
        /// These delegates are kept in static fields so the garbage collector cannot collect them
        /// while native code still holds their function pointers.
        /// </summary>
        private static readonly SdpProxyWrapper.VpnCtrlCallback vpnCtrlCallback = new SdpProxyWrapper.VpnCtrlCallback(VpnProxySiteHandlerControlPacket);
        private static readonly SdpProxyWrapper.VpnCloseCallback vpnCloseCallback = new SdpProxyWrapper.VpnCloseCallback(VpnProxySiteClose);
        private static readonly SdpProxyWrapper.ProxyLogCallback proxyLogCallback = new SdpProxyWrapper.ProxyLogCallback(ProxyLog);
        private static readonly SdpProxyWrapper.ProxyErrorCallback proxyErrorCallback = new SdpProxyWrapper.ProxyErrorCallback(ProxyError);
        private static readonly SdpProxyWrapper.ProxyPacCallback proxyPacCallback = new SdpProxyWrapper.ProxyPacCallback(ProxyPacUpdated);

        public string Ip6 => _ip6;

        public string Ip4 => _ip4;

        public bool IsRedeploying => _redeploying;

        /// <summary>
        /// param is the GCHandle of the VpnProxySite allocated in ConnectSite. The native buffer is
        /// copied into managed memory before the site handles it.
        /// </summary>
        protected static void VpnProxySiteHandlerControlPacket(long id, IntPtr buf, int len, IntPtr param)
        {
            var handle = GCHandle.FromIntPtr(param);
            var site = (VpnProxySite)handle.Target;
            Log.Debug($"Vpn Control Packet Received on site: '{site.Name}' ControlPacketLen: {len}");
            var controlPacket = new byte[len];
            Marshal.Copy(buf, controlPacket, 0, len);
            site.HandleControlPacket(controlPacket, len, true);
        }

        /// <summary>
        /// param is the GCHandle of the device, not of the site. The site is found by its proxy id.
        /// Reconnects are skipped during a deploy or restart, since Redeploy reconnects every site
        /// itself.
        /// </summary>
        protected static void VpnProxySiteClose(long id, IntPtr param)
        {
            if (param != IntPtr.Zero)
            {
                var handle = GCHandle.FromIntPtr(param);
                var tunDevice = (ProxyTunDevice)handle.Target;

                var site = tunDevice.GetProxySiteByVpnId(id);
                if (!tunDevice.IsRedeploying && site != null)
                {
                    Log.Info($"Vpn Site '{site.Name}' closed. Reconnecting.");
                    tunDevice.ReconnectSite(site);
                }
            }
        }

        protected static void ProxyError(string message, IntPtr param)
        {
            Log.Error($"[SDP_PROXY] - Error in proxy: {message}");
        }

        protected static void ProxyLog(string message, int level)
        {
            switch ((LogLevel)level)
            {
                case LogLevel.Debug:
                    Log.Debug($"[SDP_PROXY] - {message}");
                    break;

                case LogLevel.Dump:
                    Log.Dump($"[SDP_PROXY] - {message}");
                    break;

                case LogLevel.Error:
                    Log.Error($"[SDP_PROXY] - {message}");
                    break;

                case LogLevel.Fatal:
                    Log.Fatal($"[SDP_PROXY] - {message}");
                    break;

                case LogLevel.Info:
                    Log.Info($"[SDP_PROXY] - {message}");
                    break;

                case LogLevel.Trace:
                    Log.Trace($"[SDP_PROXY] - {message}");
                    break;

                case LogLevel.Warn:
                    Log.Warn($"[SDP_PROXY] - {message}");
                    break;

                default:
                    Log.Warn($"[SDP_PROXY] - Invalid Log Level. Message: {message}");
                    break;
            }
        }

        /// <summary>
        /// This is a linear scan by ProxySiteId, because the dictionary is keyed by site name. It
        /// returns null when no registered site has that id.
        /// </summary>
        public VpnProxySite GetProxySiteByVpnId(long id)
        {
            lock (_vpnProxySites)
            {
                foreach (var keyValues in _vpnProxySites)
                {
                    if (keyValues.Value.ProxySiteId == id)
                    {
                        return keyValues.Value;
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// A non-empty URL replaces the OS proxy settings with a fresh config that only enables
        /// that auto-config URL. An empty or null URL is ignored.
        /// </summary>
        protected static void ProxyPacUpdated(string pacurl)
        {

            if (!String.IsNullOrEmpty(pacurl))
            {
                var config = new OsProxyConfig();
                config.AutoConfigUrl = pacurl;
                config.IsAutoConfigUrlEnabled = true;
                _proxyAutoConfig.SetOsProxyConfig(config);
            }
        }

        public bool WritePacket(byte[] pkt, int len)
        {
            Log.Info("WritePacket: Do Nothing");
            return true;
        }

        public void SetSiteStatus(string site, string gwid, string gwhost, string gwip, TunSiteStatus status, SslErrorCode error, int protocolVersion)
        {
            // Status updates that arrive with no deployment are dropped, so a logout is not
            // followed by stale statuses.
            if (_vpnDeployment == null) { return; }

            Log.Info($"Update Site Status '{site}' - Status: {status}");
            lock (_sites)
            {
                foreach (var item in SiteConfigToDeploy.ConvertToSiteStatus(site, gwid, gwhost, gwip, status, error, protocolVersion))
                {
                    var siteName = item.Key;
                    var siteStatus = item.Value;
                    _sites.Statuses[siteName] = siteStatus;
                }
                OnSiteStatusChanged?.Invoke(_sites, _ip4, _ip6);
            }
        }


        public void Deploy(string deploymentJson, string p12, string ca)
        {
            if (deploymentJson == null || p12 == null || ca == null)
            {
                Log.Warn($"Got bad deployment {deploymentJson} {(p12 == null ? "null" : "*")} {ca}");
                return;
            }

            // Identical raw inputs are ignored. The equality check below also ignores a deployment
            // whose JSON differs but whose parsed VpnDeployment is equal.
            if (_vpnDeployment != null && deploymentJson == _jsonDeployment &&
                p12 == _p12 && ca == _ca)
            {
                return;
            }

            var vpnConfigDeployment = Serializer.ToObject<VpnDeployment>(deploymentJson);

            if (vpnConfigDeployment.Equals(_vpnDeployment)) { return; }

            // The flag is set under the same lock that Restart checks, and VpnProxySiteClose reads
            // it to suppress reconnects while sites are rebuilt. A running restart is waited for,
            // so only one Redeploy runs at a time.
            lock (_redeployLock)
            {
                while (_redeploying)
                {
                    System.Threading.Monitor.Wait(_redeployLock);
                }
                _redeploying = true;
            }

            try
            {
                // The new credentials and deployment are stored before Redeploy, because
                // ConnectSite reads _p12, _ca and _vpnDeployment on its own threads.
                _p12 = p12;
                _ca = ca;
                _jsonDeployment = deploymentJson;
                _vpnDeployment = vpnConfigDeployment;

                
                Redeploy();
               
            }
            finally
            {
                lock (_redeployLock)
                {
                    _redeploying = false;
                    System.Threading.Monitor.PulseAll(_redeployLock);
                }
            }
        }

        public void SendToServer(TunDriverControlChannelMessageContract contract)
        {
            // The values of claimsToken, entitlementToken and untrustedClaimsToken are replaced
            // with "*" in the logged copy only. The unmasked message is still sent.
            var contractLog = Regex.Replace(Serializer.ToJson(contract), "\"(claimsToken|entitlementToken|untrustedClaimsToken)\"[^\"]*\"[^\"]*\"", "\"$1\":\"*\"");
            var sent = false;
            lock (_vpnProxySites)
            {
                // contract.SiteId is used as the dictionary key, which is the site name. The
                // indexer throws if that site has not connected yet, or no longer after a logout.
                var site = _vpnProxySites[contract.SiteId];
                Log.Debug($"SendToServer / {site.Name} : {contractLog}");
                sent = site.SendTo(Serializer.ToJson(contract.Message), true);
            }

            // A failed send is reported through OnControlChannelErrorReceived with the site id,
            // not thrown.
            if(sent == false)
            {
                OnControlChannelErrorReceived?.Invoke(contract.SiteId);
            }
        }

        /// <summary>
        /// A reply from a site is parsed into an untyped JSON object and raised to listeners.
        /// Malformed JSON throws to the caller.
        /// </summary>
        public void SendTo(string site, string msg)
        {
            Log.Debug($"SendTo reply {msg}");
            object jsonMsg = JsonConvert.DeserializeObject(msg);
            OnControlChannelMessageReceived?.Invoke(site, jsonMsg);
        }

        /// <summary>
        /// Only one restart or deploy can run at a time. A restart requested while one is running
        /// returns without waiting; a deploy waits for a running restart.
        /// </summary>
        public void Restart()
        {
            Log.Info("Restarting connection with all sites");
            lock (_redeployLock)
            {
                if (_redeploying) { return; }
                _redeploying = true;
            }

            var restart = new System.Threading.Thread(() =>
            {
                try
                {
                    // With undeploy false, Logout only logs, so the deployment, credentials and
                    // site statuses stay in place for Redeploy(false).
                    Logout(false);
                    System.Threading.Thread.Sleep(1000);
                    Redeploy(false);
                }
                finally
                {
                    lock (_redeployLock)
                    {
                        _redeploying = false;
                        System.Threading.Monitor.PulseAll(_redeployLock);
                    }
                }
            });
            restart.Start();
        }

        public void Logout(bool undeploy = true)
        {
            Log.Info($"Logout undeploy={undeploy}");
            // The OS proxy settings are restored first, so the system stops pointing at the local
            // PAC script before the tunnels go down.
            if (undeploy && _vpnDeployment != null)
            {
                Log.Info($"Restoring OS Proxy Settings: Proxy Auto Config Url: '{_currentOsProxyConfig.AutoConfigUrl}'");
                _proxyAutoConfig.SetOsProxyConfig(_currentOsProxyConfig);

                var deployment = _vpnDeployment;
                // _vpnDeployment is cleared and _keepConnecting is set to false before the sites
                // are torn down. Pending ConnectSite threads then abort, and close callbacks do
                // not reconnect.
                _vpnDeployment = null;

                _p12 = null;
                _ca = null;
                _jsonDeployment = null;
                _ip4 = null;
                _ip6 = null;
                _keepConnecting = false;

                lock (_vpnProxySites)
                {
                    Log.Debug("Sites Logout");
                    foreach (var site in deployment?.Sites ?? new List<VpnSite>())
                    {
                        if (_vpnProxySites.ContainsKey(site.Name))
                        {
                            var proxySite = _vpnProxySites[site.Name];
                            if (proxySite != null)
                            {
                                Log.Info($"Unregistering site '{site.Name}' from SdpProxy");
                                // The gateway is removed from the proxy before its tunnel is
                                // closed. The pause gives the proxy time to stop using the tunnel
                                // context.
                                SdpProxyWrapper.sdp_proxy_del_gateway(_proxyPtr, proxySite.ProxySiteId);
                                System.Threading.Thread.Sleep(500);
                                proxySite.Logout();
                                proxySite.CloseTunnel(true);
                            }
                        }
                    }
                }
                MarkAllSitesDown();
                lock (_sites)
                {
                    _sites.Statuses.Clear();
                    lock (_vpnProxySites)
                    {
                        _vpnProxySites.Clear();
                    }
                }
            }
            Log.Info("Logout finished");
        }

        private void MarkAllSitesDown()
        {
            lock (_sites)
            {
                foreach (var status in _sites.Statuses)
                {
                    status.Value.Host = null;
                    status.Value.Ip = null;
                    status.Value.Status = "disconnected";
                    status.Value.ErrorCode = 0;
                }

                OnSiteStatusChanged?.Invoke(_sites, _ip4, _ip6);
            }
        }

        private void Redeploy(bool newSites = true)
        {
            if (_vpnDeployment == null)
            {
                Log.Warn("Deploy nothing");
                return;
            }

            lock (_sites)
            {
                if (newSites)
                {
                    _sites.Statuses.Clear();
                    foreach (var site in _vpnDeployment.Sites)
                    {
                        _sites.Statuses[site.Name] = new SiteStatus();
                    }
                }
            }

            Log.Info($"Deploying {_vpnDeployment.Sites.Count} sites");
            string ip4 = null, ip6 = null;

            _keepConnecting = true;
            // The native proxy is reset only when sites were registered, which drops their
            // gateways, routes and DNS entries before new sites are added. Their tunnels are closed
            // after the pause that gives the proxy time to stop using them.
            lock (_vpnProxySites)
            {
                if (_vpnProxySites.Count > 0)
                {
                    SdpProxyWrapper.sdp_proxy_reset(_proxyPtr);
                    System.Threading.Thread.Sleep(500);
                    foreach (var proxySite in _vpnProxySites.Values)
                    {
                        proxySite.CloseTunnel(false);
                    }
                    _vpnProxySites.Clear();
                }
            }

            // The device addresses come from the first site with a non-null Ip4 and the first with
            // a non-null Ip6. These can be different sites.
            foreach (var site in _vpnDeployment.Sites)
            {
                if (ip4 == null)
                {
                    ip4 = site.Ip4;
                }

                if (ip6 == null)
                {
                    ip6 = site.Ip6;
                }
                Log.Info($"Site '{site.Name}' Dynamic routes: {site.EntitlementBasedRouting}");
                var proxySite = new VpnProxySite(site, this);
                ReconnectSite(proxySite);

                _ip4 = ip4;
                _ip6 = ip6;
            }
        }

        public void ReconnectSite(VpnProxySite site)
        {
            if (!_keepConnecting) { return; }

            // A ProxySiteId of -1 means the site is not registered in the proxy. A registered site
            // has its gateway removed and its tunnel closed before it connects again.
            if (site.ProxySiteId != -1)
            {
                SdpProxyWrapper.sdp_proxy_del_gateway(_proxyPtr, site.ProxySiteId);
                System.Threading.Thread.Sleep(500);
                site.ProxySiteId = -1;
                site.CloseTunnel(true);

                Log.Info($"Reconnecting to Site: '{site.Name}'");
            }

            var connectThread = new System.Threading.Thread(() =>
            {
                ConnectSite(site);
            })
            {
                IsBackground = true
            };
            connectThread.Start();

            // The short pause staggers the start of connect threads when Redeploy reconnects many
            // sites in a row.
            System.Threading.Thread.Sleep(50);
        }

        private void ConnectSite(VpnProxySite site)
        {
            // The deployment is read once, so the DNS settings below come from the deployment that
            // was current when the connection started.
            var vpnDeployment = _vpnDeployment;
            if (vpnDeployment == null)
            {
                Log.Info($"Deployment had been aborted. Aborting connection to site {site.Name}");
                return;
            }

            // Recoverable errors are retried every 2 seconds until a connect succeeds or
            // _keepConnecting is cleared. Certificate and name errors end the attempt for good.
            while (_keepConnecting)
            {
                SslErrorCode res = site.Connect(_p12, _ca);
                if (res == SslErrorCode.ERR_OK)
                {
                    // The site is added to _vpnProxySites only after a successful connect, so
                    // lookups by name or id find connected sites only.
                    lock (_vpnProxySites)
                    {
                        _vpnProxySites[site.Name] = site;
                    }

                    Log.Info($"Site '{site.Name}' connected. Registering in SdpProxy");

                    // These handles are passed to native code as the callback parameters for
                    // control packets (the site) and close events (the device).
                    var siteHandle = GCHandle.Alloc(site);
                    var tunDeviceHandle = GCHandle.Alloc(this);

                    site.ProxySiteId = SdpProxyWrapper.sdp_proxy_add_gateway(_proxyPtr, site.Name ?? "", site.Ip4 ?? "",
                        site.Ip6 ?? "", site.TunnelContext, vpnCtrlCallback, GCHandle.ToIntPtr(siteHandle), vpnCloseCallback, GCHandle.ToIntPtr(tunDeviceHandle));
                    
                    Log.Info($"Site '{site.Name}' registered in SdpProxy");

                    //  Set Routes
                    Log.Info($"Registering routes for '{site.Name}'");

                    foreach (var route in site.Routes)
                    {
                        var splittedRoute = route.Split('/');
                        // An address containing ':' is treated as IPv6. A route is added only if
                        // the site was given an address of the same family. The same rule applies
                        // to excluded and dynamic routes.
                        if ((splittedRoute[0].IndexOf(':') == -1 && site.Ip4 != null) ||
                            (splittedRoute[0].IndexOf(':') != -1 && site.Ip6 != null))
                        {
                            AddSiteRoute(site.ProxySiteId, route);
                            Log.Debug($"Site '{site.Name}' Static route: {route}");
                        }
                    }
                    foreach (var route in site.ExcludedRoutes)
                    {
                        var splittedRoute = route.Split('/');
                        if ((splittedRoute[0].IndexOf(':') == -1 && site.Ip4 != null) ||
                            (splittedRoute[0].IndexOf(':') != -1 && site.Ip6 != null))
                        {
                            AddSiteExcludedRoute(site.ProxySiteId, route);
                            Log.Debug($"Site '{site.Name}' Excluded route: {route}");
                        }
                    }
                    foreach (var route in site.DynamicRoutes)
                    {
                        var splittedRoute = route.Split('/');
                        if ((splittedRoute[0].IndexOf(':') == -1 && site.Ip4 != null) ||
                            (splittedRoute[0].IndexOf(':') != -1 && site.Ip6 != null))
                        {
                            AddSiteRoute(site.ProxySiteId, route);
                            Log.Debug($"Site '{site.Name}' Dynamic route: {route}");
                        }
                    }

                    if (site.Ip4 != null)
                    {
                        Log.Info($"Allocated IP4: {site.Ip4} IP6: {site.Ip6}");
                    }

                    var dnsSet = false;
                    //  Set Dns Info
                    foreach (var dnsServer in vpnDeployment.DnsServers ?? new List<string>())
                    {
                        // Only IPv4 DNS servers are added, and only when the site has an IPv4
                        // address.
                        if (dnsServer.IndexOf(':') == -1 && site.Ip4 != null)
                        {
                            SdpProxyWrapper.sdp_proxy_add_dns_server(_proxyPtr, dnsServer);
                            Log.Info($"DNS Server: {dnsServer}");
                            dnsSet = true;
                        }
                    }

                    // If no DNS server was added, search domains and the DNS rewriter are skipped,
                    // but the site stays connected and the loop ends.
                    if (!dnsSet)
                    {
                        break;
                    }

                    var usesNameServerDomains = false;
                    foreach (var searchDomain in vpnDeployment.SearchDomains ?? new List<string>())
                    {
                        var newSearchDomain = searchDomain;
                        if (searchDomain.StartsWith("dns.server."))
                        {
                            usesNameServerDomains = true;

                            var current = "dns.server.".Length;
                            if (searchDomain.IndexOf(':', current) == -1)
                            {
                                var count = 0;
                                var @from = current;
                                while (count < 4 && (@from = searchDomain.IndexOf('.', @from + 1)) != -1)
                                {
                                    ++count;
                                }

                                newSearchDomain = searchDomain.Substring(@from + 1);

                                Log.Info(
                                    $"DNS Server: {searchDomain.Substring(current, @from - current)} will be used for DNS Search Domain: {newSearchDomain}");
                            }
                            else
                            {
                                // An IPv6 server has no dots, so it ends at the first dot. For
                                // example, "dns.server.fd00::53.corp" gives server "fd00::53" and
                                // domain "corp". Without a dot, the domain becomes empty and is
                                // not added.
                                var @from = searchDomain.IndexOf('.', current);
                                if (@from != -1)
                                {
                                    newSearchDomain =
                                        searchDomain.Substring(@from + 1);

                                    Log.Info(
                                        $"DNS Server: {searchDomain.Substring(current, @from - current)} will be used for DNS Search Domain: {newSearchDomain}");
                                }
                                else
                                {
                                    newSearchDomain = string.Empty;
                                    Log.Warn($"Invalid DNS Search Domain: {searchDomain}");
                                }
                            }
                        }

                        if (newSearchDomain != string.Empty)
                        {
                            SdpProxyWrapper.sdp_proxy_add_dns_search_domain(_proxyPtr, newSearchDomain);
                            Log.Info($"DNS domain: {newSearchDomain}");
                        }
                    }
                    // The rewriter gets the full, unfiltered server and search domain lists,
                    // including the "dns.server." entries, joined with commas.
                    if (usesNameServerDomains)
                    {
                        var dnsServers = string.Join(",", vpnDeployment.DnsServers ?? new List<string>());
                        var searchDomains = string.Join(",", vpnDeployment.SearchDomains ?? new List<string>());
                        SdpProxyWrapper.sdp_proxy_setup_dns_rewriter(_proxyPtr, dnsServers, searchDomains);
                    }
                    // One successful connect ends the loop. Any later drop is handled by
                    // VpnProxySiteClose calling ReconnectSite.
                    break;
                }
                else if (res == SslErrorCode.ERR_CONNECT_CLIENT_CERT_ERROR ||
                         res == SslErrorCode.ERR_CONNECT_CA_CERT_ERROR ||
                         res == SslErrorCode.ERR_CONNECT_NAME_ERROR)
                {
                    Log.Warn("Unrecoverable SSL Error while connecting with site. Aborting site connection");
                    return;
                }
                else
                {
                    System.Threading.Thread.Sleep(2000);
                }
            }
        }


        public void AddSiteRoute(long siteId, string route)
        {
            if (_proxyPtr != IntPtr.Zero)
            {
                // Routes are expected as "address/prefix". Both parts are passed to the proxy as
                // strings, so a route without '/' makes splittedRoute[1] throw.
                var splittedRoute = route.Split('/');
                Log.Debug($"Adding route {route} through site {siteId}");
                SdpProxyWrapper.sdp_proxy_add_route(_proxyPtr, splittedRoute[0], splittedRoute[1], siteId);
            }
        }

        public void AddSiteExcludedRoute(long siteId, string route)
        {
            if (_proxyPtr != IntPtr.Zero)
            {
                var splittedRoute = route.Split('/');
                Log.Debug($"Adding Excluded route {route} through site {siteId}");
                SdpProxyWrapper.sdp_proxy_add_excluded_route(_proxyPtr, splittedRoute[0], splittedRoute[1], siteId);
            }
        }

        public void RemoveSiteRoute(long siteId, string route)
        {
            if (_proxyPtr != IntPtr.Zero)
            {
                var splittedRoute = route.Split('/');
                Log.Debug($"Removing route {route} from site {siteId}");
                SdpProxyWrapper.sdp_proxy_del_route(_proxyPtr, splittedRoute[0], splittedRoute[1], siteId);
            }
        }
        private bool _proxyRunning;
        private string _jsonDeployment;
        private string _p12;
        private string _ca;
        private string _ip4;
        private string _ip6;
        private void SdpProxyLoop()
        {
            // The flag is true while sdp_proxy_run blocks on this thread. A non-zero result is
            // logged; a throw here would end the process.
            _proxyRunning = true;
            if (_proxyPtr != IntPtr.Zero)
            {
                if(SdpProxyWrapper.sdp_proxy_run(_proxyPtr) != 0)
                {
                    Log.Error("SdpProxy Aborted!");
                }
            }
            _proxyRunning = false;
        }
    }

}
