namespace Shared.Client.Logic.Components.ControlChannel.Interfaces
{
    /// <summary>
    /// The control channel closed.
    /// </summary>
    public delegate void ControlChannelClosedDelegate(DisconnectReason reason);
}
