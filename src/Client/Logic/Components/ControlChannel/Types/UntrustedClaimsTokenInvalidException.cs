/*
 * Exception with no data of its own. It can be raised with just a message, or with a message and
 * the causing exception.
 */
using System;

namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public class UntrustedClaimsTokenInvalidException : Exception
    {
        public UntrustedClaimsTokenInvalidException(string message) : base(message)
        {
        }

        public UntrustedClaimsTokenInvalidException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
