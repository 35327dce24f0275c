/*
 * Implements ICommunication over a native TLS connection handle from OpenSslWrapper. Connect
 * resolves the target, calls shim_connect and stores the returned handle; a zero handle means no
 * connection. Send and Read take _disposeLock, check the handle, and call shim_write or shim_read
 * with the timeout. A short write or an empty or failed read disposes the handle and throws
 * OpenSslConnectException, so later calls fail fast. With dump logging on, each buffer is logged
 * either as text or as Base64.
 */
using System;
using System.Net;
using System.Text;
using Shared.Base.Stream.Interfaces;
using Shared.Client.Spa;
using Shared.Debug;
using Shared.Openssl.Exceptions;
using Shared.Utility;
using SoftEtherVPN2.NetExt;
using Url = Shared.Utility.Url;

namespace Shared.Openssl
{
    public class OpenSslSocket : ICommunication
    {
        private readonly object _disposeLock = new object();

        private readonly Uri _url;
        private readonly string _validationCertificate;
        private readonly SpaConfig _spa;
        private readonly int _timeout;
        /// <summary>
        /// IntPtr.Zero means not connected; Connect sets it and Dispose resets it, so Connect can
        /// run again after Dispose.
        /// </summary>
        private IntPtr _czHandle;
        private readonly string _debugName;

        public OpenSslSocket(Uri url, string validationCertificate, SpaConfig spa, int? timeout = null,
            string debugName = "")
        {
            _debugName = debugName;
            _url = url;
            _validationCertificate = validationCertificate;
            _spa = spa;
            // Defaults to 10 and goes unscaled to the native connect, write and read calls.
            _timeout = timeout ?? 10;
        }

        public void Connect(string ipAddress = null)
        {
            // Refuses to overwrite a live handle, which would otherwise leave it open with no
            // owner.
            if (_czHandle != IntPtr.Zero)
            {
                Log.Debug($"{DebugInformation()} : Connect: Connecting on a already used czHandle");
                throw new InvalidOperationException("There is already existing handle.");
            }

            string sourceAddress = "";
            string host = _url.Host;

            // A caller-supplied address skips lookup; a lookup that yields no host throws
            // DnsNotResolvedException.
            string hostname = ipAddress ?? Url.UrlLookup.Lookup(_url)?.Host;
            if (hostname == null)
            {
                throw new DnsNotResolvedException("Failed to resolve hostname.");
            }

            // Brackets an IPv6 address so it compares equal to Uri.Host, which returns IPv6 hosts
            // in brackets.
            if (hostname.Contains(":"))
            {
                hostname = "[" + hostname + "]";
            }

            if (hostname != _url.Host)
            {
                if (!_url.Host.Contains(":") && !IPAddress.TryParse(_url.Host, out var _))
                {
                    sourceAddress = _url.Host;
                }
                host = hostname;
            }

            // The native call takes the bare address, so "[2001:db8::1]" becomes "2001:db8::1".
            host = host.Replace("[", "").Replace("]", "");

            Log.Info($"Trying to connect '{sourceAddress}/{host}' with SPA key name '{_spa?.Name}'.");

            // Without a SpaConfig, the mode is "none" and its name and key go as null.
            var spa = _spa == null ? "none" : "udp-tcp";
            _czHandle = OpenSslWrapper.shim_connect(sourceAddress, host, _url.Port, _timeout,
                false, false, null, _validationCertificate, spa, _spa?.Name, _spa?.Key, null,
                out OpenSslError error);
            // Throws the mapped exception when shim_connect returned no handle.
            HandleException(_czHandle, error);
        }

        private void HandleException(IntPtr handle, OpenSslError error)
        {
            if (handle == IntPtr.Zero)
            {
                Log.Debug($"{DebugInformation()} : Connect: Connection failed");
                // SslErrorCodeExtension turns the code into a certificate or connection exception.
                throw error.error_code.ToException();
            }

            Log.Debug($"{DebugInformation()} : Connect: Connected {_debugName}");
        }

        public void Send(byte[] data)
        {
            lock (_disposeLock)
            {
                if (_czHandle == IntPtr.Zero)
                {
                    Log.Debug($"{DebugInformation()} : Send: Tried to send on a closed socket");
                    throw new OpenSslConnectException("Socket is not connected.");
                }

                if (Log.IsDumpEnabled)
                {
                    string buffer = BufferAsString(data);
                    Log.Dump($"{DebugInformation()} : Send: octetCount {data.Length}, data: '{buffer}'");
                }

                // Sends the entire buffer in one native call; any count other than data.Length
                // counts as a lost connection.
                int octetsWritten = OpenSslWrapper.shim_write(_czHandle, data, data.Length, _timeout);
                if (octetsWritten != data.Length)
                {
                    // C# lock is re-entrant, so calling Dispose while holding _disposeLock does
                    // not deadlock.
                    Dispose();
                    Log.Debug(
                        $"{DebugInformation()} : Send: error octetswritten '{octetsWritten}' not equal to data.Length '{data.Length}'");
                    throw new OpenSslConnectException("Connection lost.");
                }
            }
        }

        /// <summary>
        /// Treats \n and \r as printable, but rejects every other control character, including tab
        /// and NUL.
        /// </summary>
        private static bool IsPrintableString(string str)
        {
            foreach (var c in str)
            {
                if (char.IsControl(c) && c != '\n' && c != '\r')
                {
                    return false;
                }
            }

            return true;
        }

        private static string BufferAsString(byte[] receivedBuffer)
        {
            // Invalid UTF-8 decodes to U+FFFD, which is not a control character, so such bytes
            // still log as text. A NUL byte sends the whole buffer to Base64.
            string buffer = Encoding.UTF8.GetString(receivedBuffer, 0, receivedBuffer.Length);
            if (IsPrintableString(buffer))
            {
                return buffer;
            }

            return Convert.ToBase64String(receivedBuffer);
        }

        public byte[] Read(int extraTimeout = 0)
        {
            lock (_disposeLock)
            {
                if (_czHandle == IntPtr.Zero)
                {
                    Log.Debug($"{DebugInformation()} : Read: Tried to read on a closed socket.");
                    throw new OpenSslConnectException("Socket is not connected.");
                }

                // Returns at most 16384 bytes per call; larger messages need repeated Reads, as
                // HttpConnection does.
                byte[] buffer = new byte[16384];
                // The extra time is added per call; a timeout of 10 with extraTimeout 5 waits 15.
                int octetCount = OpenSslWrapper.shim_read(_czHandle, buffer, buffer.Length, _timeout + extraTimeout);

                // Zero or negative means closed or failed. Both dispose the handle before throwing
                // so every later call reports not connected.
                if (octetCount > 0)
                {
                    byte[] receivedBuffer = new byte[octetCount];
                    Array.Copy(buffer, receivedBuffer, octetCount);

                    if (Log.IsDumpEnabled)
                    {
                        string bufferString = BufferAsString(receivedBuffer);
                        Log.Dump($"{DebugInformation()} : Read: octetCount {octetCount}, data: '{bufferString}'");
                    }

                    return receivedBuffer;
                }

                Dispose();
                Log.Debug($"{DebugInformation()} : Read: Connection failed: octetsRead '{octetCount}'. closing...");
                throw new OpenSslConnectException("Connection lost.");
            }
        }

        /// <summary>
        /// Joins the debug name, host:port, handle value and managed thread id for log lines.
        /// </summary>
        private string DebugInformation()
        {
            int threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            return $"{_debugName} {PrintAddress()} H{_czHandle} [[{threadId}]]";
        }

        /// <summary>
        /// Locked so a concurrent Send or Read failure and an explicit Dispose cannot disconnect
        /// the same handle twice. Send and Read hold the same lock while they use the handle, so a
        /// Dispose on another thread waits for them and never frees a handle in use.
        /// </summary>
        public void Dispose()
        {
            lock (_disposeLock)
            {
                if (_czHandle != IntPtr.Zero)
                {
                    Log.Debug($"{DebugInformation()} : Dispose {_debugName}");
                    OpenSslWrapper.shim_disconnect(_czHandle);
                    _czHandle = IntPtr.Zero;
                }
            }
        }

        private string PrintAddress()
        {
            // Stays empty when there is no URL; otherwise it starts with a space to separate it in
            // DebugInformation.
            string ret = "";
            if (_url != null)
            {
                ret += $" ({_url.Host}:{_url.Port})";
            }

            return ret;
        }
    }
}
