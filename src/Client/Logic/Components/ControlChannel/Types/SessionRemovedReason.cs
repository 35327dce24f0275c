/*
 * Wraps a raw string. Its Type is SessionRemoved, the same as the SessionRemoved class, so Type
 * does not distinguish them, and ToString labels Raw as a token.
 */
using Shared.Client.Logic.Components.ControlChannel.Interfaces;

namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public class SessionRemovedReason : IControlChannelAction
    {
        public SessionRemovedReason(string raw)
        {
            Raw = raw;
        }

        public string Raw { get; set; }
        public ControlChannelType Type => ControlChannelType.SessionRemoved;

        public override string ToString()
        {
            return $"[SessionRemovedReason: Token '{Raw}']";
        }
    }
}
