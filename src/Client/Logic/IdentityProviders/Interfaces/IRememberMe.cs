namespace Shared.Client.Logic.IdentityProviders.Interfaces
{
    /// <summary>
    /// An identity provider whose credentials can be kept for the next sign-in.
    /// </summary>
    public interface IRememberMe
    {
        bool RememberMe { get; }

        void SetRememberMe(bool rememberMe);
    }
}
