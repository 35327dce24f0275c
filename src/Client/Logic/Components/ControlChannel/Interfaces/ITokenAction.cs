namespace Shared.Client.Logic.Components.ControlChannel.Interfaces
{
    /// <summary>
    /// A gateway's notice about one of the client's tokens.
    /// </summary>
    public interface ITokenAction : IControlChannelAction
    {
    }
}
