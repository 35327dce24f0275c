/*
 * Token action with an id and a time left, both of which the receiver passes to the token
 * provider's UpdateTokenId. ToString shows the id and Type but omits TimeLeft.
 */
using Shared.Client.Logic.Components.ControlChannel.Interfaces;

namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public class TokenRenewal : ITokenAction
    {
        public TokenRenewal(string tokenId, int timeLeft)
        {
            TokenId = tokenId;
            TimeLeft = timeLeft;
        }

        public string TokenId { get; set; }

        public int TimeLeft { get; set; }

        public ControlChannelType Type => ControlChannelType.Renewal;

        public override string ToString()
        {
            return $"TokenId: {TokenId}, Type: {Type}";
        }
    }
}
