/*
 * Exception with no data of its own. It can be raised with just a message, or with a message and
 * the causing exception.
 */
using System;

namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public class NewEntitlementTokenRequiredException : Exception
    {
        public NewEntitlementTokenRequiredException(string message) : base(message)
        {
        }

        public NewEntitlementTokenRequiredException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
