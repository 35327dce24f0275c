/*
 * Exception that carries a DisconnectReason so callers can branch on the cause. The factory raises
 * it from HTTP failures with the original exception as inner.
 */
using System;
using Shared.Client.Logic.Components.ControlChannel.Interfaces;

namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public class ControlChannelDisconnectedException : Exception
    {
        public readonly DisconnectReason Reason;

        public ControlChannelDisconnectedException(DisconnectReason reason, string message, Exception innerException) : base(message, innerException)
        {
            Reason = reason;
        }

        public ControlChannelDisconnectedException(DisconnectReason reason, string message) : base(message)
        {
            Reason = reason;
        }
    }
}
