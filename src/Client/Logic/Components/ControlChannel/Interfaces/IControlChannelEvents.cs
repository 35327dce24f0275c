namespace Shared.Client.Logic.Components.ControlChannel.Interfaces
{
    /// <summary>
    /// A control channel's gateway calls and its closing.
    /// </summary>
    public interface IControlChannelEvents : IControlChannelRemedyEvents
    {
        event ControlChannelClosedDelegate OnControlChannelClosed;
    }
}
