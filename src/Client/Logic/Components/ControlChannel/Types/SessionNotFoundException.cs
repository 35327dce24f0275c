/*
 * Exception with no message or data; only its type conveys the condition.
 */
using System;

namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public class SessionNotFoundException : Exception
    {
        public SessionNotFoundException()
        {
        }
    }
}
