/*
 * Models the operating system's proxy settings, an auto-config URL plus HTTP, HTTPS, FTP and SOCKS
 * proxies, and turns them into the text of a proxy auto-config script. GetProxyAutoConfigScript
 * takes one of two paths. When the auto-config URL is set and enabled, it downloads the script
 * from that URL. Otherwise it writes a FindProxyForURL function from the enabled manual proxies.
 * With neither, the result is an empty string. NullProxyAutoConfig ignores writes and hands out a
 * default config, so its script is always empty.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Shared.Debug;

namespace Shared.Proxy
{
    /// <summary>
    /// Reads and writes the operating system's proxy settings. Get must return a config whose
    /// AutoConfigUrl is not null.
    /// </summary>
    public interface IProxyAutoConfig
    {
        OsProxyConfig GetOsProxyConfig();

        void SetOsProxyConfig(OsProxyConfig config);
    }

    public class OsProxyConfig
    {
        private string _proxyAutoConfigUrl;
        private bool _proxyAutoConfigEnabled;
        private ProxyProperties _httpProxy;
        private ProxyProperties _httpsProxy;
        private ProxyProperties _ftpProxy;
        private ProxyProperties _socksProxy;

        public string AutoConfigUrl
        {
            get { return _proxyAutoConfigUrl; }
            set { _proxyAutoConfigUrl = value; }
        }

        public bool IsAutoConfigUrlEnabled
        {
            get { return _proxyAutoConfigEnabled; }
            set { _proxyAutoConfigEnabled = value; }
        }

        public ProxyProperties HttpProxy
        {
            get { return _httpProxy; }
            set { _httpProxy = value; }
        }

        public ProxyProperties HttpsProxy
        {
            get { return _httpsProxy; }
            set { _httpsProxy = value; }
        }

        public ProxyProperties FtpProxy
        {
            get { return _ftpProxy; }
            set { _ftpProxy = value; }
        }

        public ProxyProperties SocksProxy
        {
            get { return _socksProxy; }
            set { _socksProxy = value; }
        }

        /// <summary>
        /// Counts the enabled manual proxies, from 0 to 4. It reads all four proxy properties, so
        /// none of them may have been set to null.
        /// </summary>
        public int TotalProxies
        {
            get
            {
                int totalProxies = (_httpProxy.IsEnabled ? 1 : 0);
                totalProxies += (_httpsProxy.IsEnabled ? 1 : 0);
                totalProxies += (_ftpProxy.IsEnabled ? 1 : 0);
                totalProxies += (_socksProxy.IsEnabled ? 1 : 0);
                return totalProxies;
            }
        }

        /// <summary>
        /// The defaults leave every proxy disabled and the URL empty, so a fresh config yields
        /// TotalProxies 0 and an empty script.
        /// </summary>
        public OsProxyConfig()
        {
            _proxyAutoConfigUrl = "";
            _proxyAutoConfigEnabled = false;
            _httpProxy = new ProxyProperties("", "", false) {Server = "", Port = "", IsEnabled = false};
            _httpsProxy = new ProxyProperties("", "", false) {Server = "", Port = "", IsEnabled = false};
            _ftpProxy = new ProxyProperties("", "", false) {Server = "", Port = "", IsEnabled = false};
            _socksProxy = new ProxyProperties("", "", false) {Server = "", Port = "", IsEnabled = false};
        }

        public virtual string GetProxyAutoConfigScript()
        {
            string proxyAutoConfigScript = "";
            // The auto-config URL takes priority. Once it is enabled, the manual proxies are
            // ignored even if the download fails, and the result is then an empty string.
            if (_proxyAutoConfigUrl != string.Empty && _proxyAutoConfigEnabled)
            {
                try
                {
                    var autoConfigRequest = (HttpWebRequest) WebRequest.Create(_proxyAutoConfigUrl);
                    // The timeout is in milliseconds, so the fetch gives up after two seconds and
                    // follows at most three redirects.
                    autoConfigRequest.Timeout = 2000;
                    autoConfigRequest.AllowAutoRedirect = true;
                    autoConfigRequest.MaximumAutomaticRedirections = 3;
                    using var autoConfigResponse = (HttpWebResponse)autoConfigRequest.GetResponse();
                    string responseContent = new StreamReader(autoConfigResponse.GetResponseStream(), Encoding.UTF8).ReadToEnd();

                    // A response that does not define FindProxyForURL is dropped, for example an
                    // HTML error page, and the method returns an empty string.
                    if (responseContent.Contains("FindProxyForURL("))
                    {
                        proxyAutoConfigScript = responseContent;
                    }
                    autoConfigResponse.Close();
                }
                catch (Exception e)
                {
                    // Any failure, such as a timeout or a status that GetResponse raises as a
                    // WebException, is only logged, and an empty script is returned.
                    Log.Warn("Couldn't get the current PAC script content - " + e.Message);
                }
            }
            else if (TotalProxies > 0) // Apply the Proxies reported by OS/User
            {
                // Each enabled scheme proxy adds a prefix check, tried in the order http, https,
                // ftp. For example, an HTTP proxy at host h and port 8080 gives
                // "if(url.startsWith('http:')){ return "PROXY h:8080"; }". An https URL does not
                // start with 'http:', so the two checks do not overlap.
                proxyAutoConfigScript += "function FindProxyForURL(url, host) {\n";
                if (_httpProxy.IsEnabled)
                {
                    proxyAutoConfigScript += "if(url.startsWith('http:')){\n\treturn \"PROXY " + _httpProxy.Server + ":" + _httpProxy.Port + "\";\n}";
                }
                if (_httpsProxy.IsEnabled)
                {
                    proxyAutoConfigScript += "if(url.startsWith('https:')){\n\treturn \"PROXY " + _httpsProxy.Server + ":" + _httpsProxy.Port + "\";\n}";
                }
                if (_ftpProxy.IsEnabled)
                {
                    proxyAutoConfigScript += "if(url.startsWith('ftp:')){\n\treturn \"PROXY " + _ftpProxy.Server + ":" + _ftpProxy.Port + "\";\n}";
                }
                if (_socksProxy.IsEnabled)
                {
                    // The SOCKS return has no condition and comes after the scheme checks, so it
                    // catches every URL they did not match. Without it, the function has no final
                    // return.
                    proxyAutoConfigScript += "\n\treturn \"SOCKS " + _socksProxy.Server + ":" + _socksProxy.Port + "\";\n";
                }
                proxyAutoConfigScript += "}\n";
            }
            return proxyAutoConfigScript;
        }
    }

    internal class NullProxyAutoConfig : IProxyAutoConfig
    {
        public void SetOsProxyConfig(OsProxyConfig config){ }
        public OsProxyConfig GetOsProxyConfig(){ return new OsProxyConfig(); }
    }
}
