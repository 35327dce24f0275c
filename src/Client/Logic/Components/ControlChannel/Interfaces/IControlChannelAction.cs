namespace Shared.Client.Logic.Components.ControlChannel.Interfaces
{
    /// <summary>
    /// A request or notice from a gateway, told apart by its Type.
    /// </summary>
    public interface IControlChannelAction
    {
        ControlChannelType Type { get; }
    }
}
