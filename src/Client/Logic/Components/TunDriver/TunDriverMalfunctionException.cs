using System;

namespace Shared.Client.Logic.Components.TunDriver
{
    /// <summary>
    /// The tunnel failed in a way the session cannot go on with; the message says how.
    /// </summary>
    public class TunDriverMalfunctionException : Exception
    {
        public TunDriverMalfunctionException(string message) : base(message)
        {
        }
    }
}
