namespace Shared.Client.Logic.Components.ControlChannel.Interfaces
{
    /// <summary>
    /// The kind of a request or notice a gateway sends over the control channel.
    /// </summary>
    public enum ControlChannelType
    {
        DisplayMessage,
        Otp,
        OtpWithError,
        RenewPassword,
        Reason,
        Renewal,
        Revocation,
        SessionRemoved
    }
}
