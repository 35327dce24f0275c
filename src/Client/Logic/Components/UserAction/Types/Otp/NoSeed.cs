namespace Shared.Client.Logic.Components.UserAction.Types.Otp
{
    /// <summary>
    /// The user already has a seed; only the password is asked for.
    /// </summary>
    public class NoSeed : IOtpSeed
    {
    }
}
