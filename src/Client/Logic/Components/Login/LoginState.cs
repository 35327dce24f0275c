namespace Shared.Client.Logic.Components.Login
{
    /// <summary>
    /// The steps of the sign-in wizard, in their usual order; a step's result names the next one.
    /// SelectedProvider is the sign-in with the chosen provider, LoggedIn the end.
    /// </summary>
    public enum LoginState
    {
        DisplayName,
        ControllerUrl,
        TrustCertificate,
        IdentityProvider,
        SelectedProvider,
        OnBoardingOtp,
        LoggedIn
    }
}
