using Shared.Client.Logic.Components.ControlChannel.Types;

namespace Shared.Client.Logic.Components.ControlChannel.Interfaces
{
    /// <summary>
    /// Takes the gateway notices a ControlChannelQueue hands out one at a time.
    /// </summary>
    public interface IControlChannelHandler
    {
        void DisplayMessage(RemedyDisplayMessage remedyDisplayMessage);

        void OtpAuthentication(RemedyOtp remedyOtp);

        void Reason(RemedyReason remedyReason);

        void TokenRenewal(TokenRenewal tokenRenewal);

        void TokenRevocation(TokenRevocation tokenRevocation);

        void SessionRemoved(SessionRemoved sessionRemoved);
    }
}
