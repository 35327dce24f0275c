/*
 * Wraps a raw string. The receiver's session-removed handler does not read it and uses the token
 * provider's claims token id instead.
 */
using Shared.Client.Logic.Components.ControlChannel.Interfaces;

namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public class SessionRemoved : IControlChannelAction
    {
        public SessionRemoved(string raw)
        {
            Raw = raw;
        }

        public string Raw { get; set; }
        public ControlChannelType Type => ControlChannelType.SessionRemoved;

        public override string ToString()
        {
            return $"[SessionRemoved: Token '{Raw}']";
        }
    }
}
