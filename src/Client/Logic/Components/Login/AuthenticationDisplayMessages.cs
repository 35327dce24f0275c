namespace Shared.Client.Logic.Components.Login
{
    /// <summary>
    /// The wording of a provider kind for a rejected first sign-in.
    /// </summary>
    public class AuthenticationDisplayMessages
    {
        public AuthenticationDisplayMessages(string authenticationFailed)
        {
            AuthenticationFailed = authenticationFailed;
        }

        public string AuthenticationFailed { get; }
    }
}
