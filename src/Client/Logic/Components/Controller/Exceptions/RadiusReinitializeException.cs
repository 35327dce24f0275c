/*
 * Wraps another exception, reuses its message and adds an extra message.
 */
using System;

namespace Shared.Client.Logic.Components.Controller.Exceptions
{
    public class RadiusReinitializeException : Exception
    {
        public string ExtraMessage { get; }

        /// <summary>
        /// e must not be null, because its Message is read in the base call.
        /// </summary>
        public RadiusReinitializeException(Exception e, string extraMessage) : base(e.Message, e)
        {
            ExtraMessage = extraMessage;
        }
    }
}
