namespace Shared.Client.Logic.Components.ControlChannel.Interfaces
{
    /// <summary>
    /// The calls a gateway makes on the client, as events. They are raised on the channel's
    /// thread.
    /// </summary>
    public interface IControlChannelRemedyEvents
    {
        event DisplayMessageDelegate OnDisplayMessage;

        event OtpAuthenticationDelegate OnOtpAuth;

        event RenewPasswordDelegate OnEnterPassword;

        event ReasonDelegate OnReason;

        event TokenRenewalDelegate OnTokenRenewal;

        event TokenRevocationDelegate OnTokenRevocation;

        event SessionRemovedDelegate OnSessionRemoved;

        event AppUpdateDelegate OnAppUpdate;
    }
}
