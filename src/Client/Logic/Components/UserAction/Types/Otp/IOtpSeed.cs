namespace Shared.Client.Logic.Components.UserAction.Types.Otp
{
    /// <summary>
    /// What the controller answered when a one-time password was set up; the kind says how the
    /// user gets the password.
    /// </summary>
    public interface IOtpSeed
    {
    }
}
