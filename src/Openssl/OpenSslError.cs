using SoftEtherVPN2.NetExt;

namespace Shared.Openssl
{
    /// <summary>
    /// Carries the error code that shim_connect returns through its out parameter.
    /// </summary>
    public struct OpenSslError
    {
        public SslErrorCode error_code { get; set; }
    }
}
