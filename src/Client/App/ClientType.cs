namespace Shared.Client.App
{
    /// <summary>
    /// How the process was started; the action center is given it once and it never changes.
    /// </summary>
    public enum ClientType
    {
        Service,
        Headless
    }
}
