/*
 * Exception with no data of its own, built only from a message and an inner exception.
 */
using System;

namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public class NewClaimsTokenRequiredException : Exception
    {
        public NewClaimsTokenRequiredException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
