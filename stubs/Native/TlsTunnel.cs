// Stand-in for the native TLS library (see OpenSslWrapper.cs): one TLS client connection on
// .NET's SslStream. No SPA knock is sent and there is no DTLS.
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Shared.Openssl;

namespace SoftEtherVPN2.NetExt
{
    /// <summary>
    /// A TLS client connection. The server is checked only when a CA is given: its chain must end
    /// at that CA, and its certificate must name the host when a host name is given. Revocation is
    /// not checked. Writes are serialized; one read may run beside them.
    /// </summary>
    public class TlsTunnel : IDisposable
    {
        private readonly Socket _socket;
        private readonly SslStream _stream;
        private readonly object _writeLock = new object();

        private TlsTunnel(Socket socket, SslStream stream)
        {
            _socket = socket;
            _stream = stream;
        }

        /// <summary>
        /// ca is PEM (one or more certificates) or base64 DER; p12 is a base64 PKCS#12 without
        /// password. Returns null and sets error when the connection cannot be made.
        /// </summary>
        public static TlsTunnel Connect(string hostName, string ip, int port, int timeoutSeconds, string p12,
            string ca, out SslErrorCode error)
        {
            X509Certificate2Collection clientCertificates = null;
            if (!string.IsNullOrEmpty(p12))
            {
                try
                {
                    clientCertificates = new X509Certificate2Collection(
                        X509CertificateLoader.LoadPkcs12(Convert.FromBase64String(p12), null));
                }
                catch (Exception e) when (e is FormatException || e is CryptographicException)
                {
                    error = SslErrorCode.ERR_CONNECT_CLIENT_CERT_ERROR;
                    return null;
                }
            }

            X509Certificate2Collection trustedCas = null;
            if (!string.IsNullOrEmpty(ca))
            {
                trustedCas = ReadCertificates(ca);
                if (trustedCas == null)
                {
                    error = SslErrorCode.ERR_CONNECT_CA_CERT_ERROR;
                    return null;
                }
            }

            var rejection = SslErrorCode.ERR_CONNECT_FAILED;
            var options = new SslClientAuthenticationOptions
            {
                TargetHost = hostName ?? string.Empty,
                ClientCertificates = clientCertificates,
                RemoteCertificateValidationCallback = (sender, certificate, chain, errors) =>
                {
                    if (trustedCas == null)
                    {
                        return true;
                    }

                    if (!ChainsTo(certificate, chain, trustedCas))
                    {
                        rejection = SslErrorCode.ERR_WRONG_CERTIFICATE;
                        return false;
                    }

                    if (!string.IsNullOrEmpty(hostName) && errors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch))
                    {
                        rejection = SslErrorCode.ERR_CONNECT_NAME_ERROR;
                        return false;
                    }

                    return true;
                }
            };

            var socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
            SslStream stream = null;
            using var timeout = timeoutSeconds > 0
                ? new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds))
                : new CancellationTokenSource();
            try
            {
                socket.ConnectAsync(ip, port, timeout.Token).AsTask().GetAwaiter().GetResult();
                stream = new SslStream(new NetworkStream(socket, true));
                stream.AuthenticateAsClientAsync(options, timeout.Token).GetAwaiter().GetResult();
            }
            catch (Exception e) when (e is AuthenticationException || e is IOException || e is SocketException ||
                                      e is OperationCanceledException || e is ArgumentException)
            {
                stream?.Dispose();
                socket.Dispose();
                error = e is AuthenticationException ? rejection : SslErrorCode.ERR_CONNECT_FAILED;
                return null;
            }

            error = SslErrorCode.ERR_OK;
            return new TlsTunnel(socket, stream);
        }

        /// <summary>
        /// Bytes read; 0 when the peer closed, -1 on failure or when timeoutSeconds (0: none)
        /// passed.
        /// </summary>
        public int Read(byte[] buffer, int length, int timeoutSeconds)
        {
            try
            {
                _socket.ReceiveTimeout = timeoutSeconds > 0 ? timeoutSeconds * 1000 : 0;
                return _stream.Read(buffer, 0, length);
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException ||
                                      e is NotSupportedException)
            {
                return -1;
            }
        }

        /// <summary>
        /// length when all was written, -1 otherwise.
        /// </summary>
        public int Write(byte[] buffer, int length, int timeoutSeconds)
        {
            lock (_writeLock)
            {
                try
                {
                    _socket.SendTimeout = timeoutSeconds > 0 ? timeoutSeconds * 1000 : 0;
                    _stream.Write(buffer, 0, length);
                    return length;
                }
                catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
                {
                    return -1;
                }
            }
        }

        public void Dispose()
        {
            _stream.Dispose();
            _socket.Dispose();
        }

        private static X509Certificate2Collection ReadCertificates(string text)
        {
            var certificates = new X509Certificate2Collection();
            try
            {
                if (text.Contains("-----BEGIN"))
                {
                    certificates.ImportFromPem(text);
                }
                else
                {
                    certificates.Add(X509CertificateLoader.LoadCertificate(Convert.FromBase64String(text)));
                }
            }
            catch (Exception e) when (e is FormatException || e is CryptographicException)
            {
                return null;
            }

            return certificates.Count == 0 ? null : certificates;
        }

        private static bool ChainsTo(X509Certificate certificate, X509Chain sent, X509Certificate2Collection trustedCas)
        {
            if (certificate == null)
            {
                return false;
            }

            using var chain = new X509Chain();
            chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
            chain.ChainPolicy.CustomTrustStore.AddRange(trustedCas);
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            if (sent != null)
            {
                foreach (var element in sent.ChainElements)
                {
                    chain.ChainPolicy.ExtraStore.Add(element.Certificate);
                }
            }

            return chain.Build(certificate as X509Certificate2 ?? X509CertificateLoader.LoadCertificate(certificate.GetRawCertData()));
        }
    }
}
