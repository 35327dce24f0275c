/*
 * Wraps a raw token string. Its Type is Renewal, the same value TokenRenewal reports, so Type
 * alone does not tell the two apart.
 */
using Shared.Client.Logic.Components.ControlChannel.Interfaces;

namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public class RenewalTokenId : IControlChannelAction
    {
        public RenewalTokenId(string raw)
        {
            Raw = raw;
        }

        public string Raw { get; set; }
        public ControlChannelType Type => ControlChannelType.Renewal;

        public override string ToString()
        {
            return $"[RenewalTokenId: Token '{Raw}']";
        }
    }
}
