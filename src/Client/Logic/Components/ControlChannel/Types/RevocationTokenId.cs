/*
 * Wraps a raw token string. Its Type is Revocation, the same value TokenRevocation reports, so
 * Type alone does not tell the two apart.
 */
using Shared.Client.Logic.Components.ControlChannel.Interfaces;

namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public class RevocationTokenId : IControlChannelAction
    {
        public RevocationTokenId(string raw)
        {
            Raw = raw;
        }

        public string Raw { get; set; }
        public ControlChannelType Type => ControlChannelType.Revocation;

        public override string ToString()
        {
            return $"[RevocationTokenId: Token '{Raw}']";
        }
    }
}
