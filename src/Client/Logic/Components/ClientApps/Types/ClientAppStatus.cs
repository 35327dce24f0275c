namespace Shared.Client.Logic.Components.ClientApps.Types
{
    /// <summary>
    /// What the gateway allows for an app: it may be opened, it needs the user's remedies first,
    /// or it is blocked. The gateway sends the name in lower case.
    /// </summary>
    public enum ClientAppStatus
    {
        Allowed,
        Remedy,
        Blocked
    }
}
