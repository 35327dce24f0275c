/*
 * IOException subtype for certificate failures, so IOException handlers also catch it.
 */
using System.IO;

namespace Shared.Openssl.Exceptions
{
    public class CertificateInvalidException : IOException
    {
        public CertificateInvalidException(string message) : base(message)
        {
        }
    }
}
