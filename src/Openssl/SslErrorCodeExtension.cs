/*
 * Maps a native SslErrorCode to an IOException subtype. Certificate errors get a localized
 * invalid-certificate message, and the name error gets CertificateHostnameNotMatchedException. Any
 * other code becomes OpenSslConnectException with a localized connection-failure message.
 */
using System;
using Shared.Client.Resources;
using Shared.Openssl.Exceptions;

namespace Shared.Openssl
{
    internal static class SslErrorCodeExtension
    {
        public static Exception ToException(this SslErrorCode errorCode)
        {
            switch (errorCode)
            {
                case SslErrorCode.ERR_WRONG_CERTIFICATE:
                case SslErrorCode.ERR_CERT_NAME_NOT_FOUND:
                    return new CertificateInvalidException(I18NHelper.Localize("Exception.InvalidCert"));

                case SslErrorCode.ERR_CONNECT_NAME_ERROR:
                    return new CertificateHostnameNotMatchedException();

                default:
                    return new OpenSslConnectException(I18NHelper.Localize("Exception.ConnectionFail"));
            }
        }
    }
}
