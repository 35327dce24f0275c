/*
 * Token action with an id, a reason and a time left, typed Revocation. The receiver hands the id
 * and time left to UpdateTokenId, and ToString shows only the id and Type.
 */
using Shared.Client.Logic.Components.ControlChannel.Interfaces;

namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public class TokenRevocation : ITokenAction
    {
        public TokenRevocation(string tokenId, string reason, int timeLeft)
        {
            TokenId = tokenId;
            Reason = reason;
            TimeLeft = timeLeft;
        }

        public string TokenId { get; set; }

        public string Reason { get; set; }

        public int TimeLeft { get; set; }

        public ControlChannelType Type => ControlChannelType.Revocation;

        public override string ToString()
        {
            return $"TokenId: {TokenId}, Type: {Type}";
        }
    }
}
