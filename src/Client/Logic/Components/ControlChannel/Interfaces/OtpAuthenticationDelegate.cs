using Shared.Client.Logic.Components.ControlChannel.Types;

namespace Shared.Client.Logic.Components.ControlChannel.Interfaces
{
    /// <summary>
    /// The gateway asks the user for a one-time code.
    /// </summary>
    public delegate void OtpAuthenticationDelegate(RemedyOtp remedyOtp);
}
