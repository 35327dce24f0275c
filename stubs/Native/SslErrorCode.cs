// Stand-in: the error codes of the native TLS library, as far as its callers in src and this
// replacement (OpenSslWrapper.cs) use them. The original numbers are not known here.
namespace Shared.Openssl
{
    /// <summary>
    /// Why a TLS connect failed; 0 means success.
    /// </summary>
    public enum SslErrorCode
    {
        ERR_OK = 0,
        NO_ERROR = 0,
        /// <summary>Socket, timeout or handshake failure.</summary>
        ERR_CONNECT_FAILED = 1,
        /// <summary>The server certificate does not chain to the given CA.</summary>
        ERR_WRONG_CERTIFICATE = 2,
        /// <summary>Named by the native library; this replacement does not return it.</summary>
        ERR_CERT_NAME_NOT_FOUND = 3,
        /// <summary>The server certificate is not issued for the host name.</summary>
        ERR_CONNECT_NAME_ERROR = 4,
        /// <summary>The client certificate (PKCS#12) cannot be used.</summary>
        ERR_CONNECT_CLIENT_CERT_ERROR = 5,
        /// <summary>The CA certificate cannot be read.</summary>
        ERR_CONNECT_CA_CERT_ERROR = 6,
        /// <summary>DTLS was asked for; this replacement has none.</summary>
        ERR_DTLS_NOT_SUPPORTED = 7
    }
}
