// Stand-in for the native TLS library ("OpenSSL shim") that src calls through OpenSslWrapper.
// A small working replacement on .NET's SslStream, RSA, X509Certificate2 and zlib, written from
// its callers in src. It performs no SPA knock (the SPA arguments are ignored) and has no DTLS: a
// dtls connect fails with ERR_DTLS_NOT_SUPPORTED. The VPN-mode handshake of the native library
// (client version, tunnel protocol version) is not known, so none is made and no tunnel protocol
// version is negotiated.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using SoftEtherVPN2.NetExt;

namespace Shared.Openssl
{
    /// <summary>
    /// The shim_* calls: TLS connections held by handle, zlib packing, RSA keys and PKCS#12.
    /// Timeouts are in seconds, 0 meaning none.
    /// </summary>
    public static class OpenSslWrapper
    {
        private const byte ZlibCompression = 0x02;

        private static readonly ConcurrentDictionary<IntPtr, TlsTunnel> Tunnels =
            new ConcurrentDictionary<IntPtr, TlsTunnel>();

        private static long _lastHandle;

        /// <summary>
        /// Returns the handle of a new TLS connection to ip:port, or IntPtr.Zero with the reason in
        /// error. sniHost is sent as SNI and checked against the server certificate ("" for
        /// neither); a null ca accepts any server; p12 is the client certificate or null.
        /// </summary>
        public static IntPtr shim_connect(string sniHost, string ip, int port, int timeoutSec, bool vpnMode, bool dtls,
            string p12, string ca, string spaMode, string spaName, string spaKey, string clientVersion,
            out OpenSslError error)
        {
            error = new OpenSslError();
            if (dtls)
            {
                error.error_code = SslErrorCode.ERR_DTLS_NOT_SUPPORTED;
                return IntPtr.Zero;
            }

            var tunnel = TlsTunnel.Connect(sniHost, ip, port, timeoutSec, p12, ca, out var code);
            error.error_code = code;
            if (tunnel == null)
            {
                shim_log_device($"connect to {sniHost}/{ip}:{port} failed: {code}");
                return IntPtr.Zero;
            }

            var handle = new IntPtr(Interlocked.Increment(ref _lastHandle));
            Tunnels[handle] = tunnel;
            return handle;
        }

        /// <summary>
        /// Bytes written: len, or -1 when the connection failed or is unknown.
        /// </summary>
        public static int shim_write(IntPtr handle, byte[] buffer, int len, int timeoutSec)
        {
            return Tunnels.TryGetValue(handle, out var tunnel) ? tunnel.Write(buffer, len, timeoutSec) : -1;
        }

        /// <summary>
        /// Bytes read (at most len); 0 when the peer closed, -1 on failure, timeout or an unknown
        /// handle.
        /// </summary>
        public static int shim_read(IntPtr handle, byte[] buffer, int len, int timeoutSec)
        {
            return Tunnels.TryGetValue(handle, out var tunnel) ? tunnel.Read(buffer, len, timeoutSec) : -1;
        }

        public static void shim_disconnect(IntPtr handle)
        {
            if (Tunnels.TryRemove(handle, out var tunnel))
            {
                tunnel.Dispose();
            }
        }

        /// <summary>
        /// 0: this replacement negotiates no tunnel protocol version. -1 for an unknown handle.
        /// </summary>
        public static int shim_get_protocol_version(IntPtr handle)
        {
            return Tunnels.ContainsKey(handle) ? 0 : -1;
        }

        /// <summary>
        /// zlib-compresses src[0..srcLen) into dst at dstOffset. Returns the compressed length, or
        /// -1 (dst untouched) for another type or when it does not fit in dstCapacity bytes.
        /// </summary>
        public static int shim_pack(byte type, byte[] src, int srcLen, byte[] dst, int dstOffset, int dstCapacity)
        {
            if (type != ZlibCompression)
            {
                return -1;
            }

            var packed = new MemoryStream();
            using (var zlib = new ZLibStream(packed, CompressionLevel.Optimal, true))
            {
                zlib.Write(src, 0, srcLen);
            }

            if (packed.Length > dstCapacity)
            {
                return -1;
            }

            Array.Copy(packed.GetBuffer(), 0, dst, dstOffset, packed.Length);
            return (int)packed.Length;
        }

        /// <summary>
        /// Inflates zlib data src[srcOffset..srcOffset+srcLen) into dst. Returns the length, or -1
        /// for another type, bad data or more than dstCapacity bytes.
        /// </summary>
        public static int shim_unpack(byte type, byte[] src, int srcOffset, int srcLen, byte[] dst, int dstCapacity)
        {
            if (type != ZlibCompression)
            {
                return -1;
            }

            try
            {
                using var zlib = new ZLibStream(new MemoryStream(src, srcOffset, srcLen), CompressionMode.Decompress);
                var length = 0;
                int read;
                while (length < dstCapacity && (read = zlib.Read(dst, length, dstCapacity - length)) > 0)
                {
                    length += read;
                }

                return zlib.ReadByte() < 0 ? length : -1;
            }
            catch (InvalidDataException)
            {
                return -1;
            }
        }

        /// <summary>
        /// The library's device log is standard error.
        /// </summary>
        public static void shim_log_device(string message)
        {
            Console.Error.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [shim] {message}");
        }

        /// <summary>
        /// A new RSA key pair as "private,public": PKCS#1 private key PEM, then SubjectPublicKeyInfo
        /// PEM.
        /// </summary>
        public static string shim_rsa_keygen(int bits)
        {
            using var rsa = RSA.Create(bits);
            return rsa.ExportRSAPrivateKeyPem() + "," + rsa.ExportSubjectPublicKeyInfoPem();
        }

        /// <summary>
        /// Base64 PKCS#12 (no password) of a PEM certificate and its PEM private key; null when
        /// they cannot be read or do not belong together.
        /// </summary>
        public static string shim_pkcs12_create(string signedCert, string privateKey)
        {
            try
            {
                using var certificate = X509Certificate2.CreateFromPem(signedCert, privateKey);
                return Convert.ToBase64String(certificate.Export(X509ContentType.Pkcs12));
            }
            catch (CryptographicException e)
            {
                shim_log_device($"pkcs12 create failed: {e.Message}");
                return null;
            }
        }
    }
}
