namespace Shared.Client.Logic.Components.ControlChannel.Interfaces
{
    /// <summary>
    /// Whether a control channel can still carry requests.
    /// </summary>
    public enum Connection
    {
        Connected,
        Disconnected
    }
}
