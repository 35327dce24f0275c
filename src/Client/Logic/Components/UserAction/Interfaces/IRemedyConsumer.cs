namespace Shared.Client.Logic.Components.UserAction.Interfaces
{
    /// <summary>
    /// Shows a gateway's remedy request to the user; it may be called from any thread.
    /// </summary>
    public interface IRemedyConsumer
    {
        void Consume(IRemedyControlChannelAction remedy);
    }
}
