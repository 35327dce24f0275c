/*
 * Exception that adds nothing to its base type and is built from a message plus an inner
 * exception.
 */
using System;

namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public class ClaimsTokenNeedsRefreshException : Exception
    {
        public ClaimsTokenNeedsRefreshException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
