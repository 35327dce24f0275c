namespace Shared.Client.Tokens
{
    /// <summary>
    /// How usable the current token is: Expiring asks for a new one while the old still works,
    /// NeedsRefresh asks the controller to refresh it, Expired means it no longer works.
    /// </summary>
    public enum TokenValidity
    {
        Valid,
        Expiring,
        NeedsRefresh,
        Expired
    }
}
