namespace Shared.Client.Logic.Components.ControlChannel.Interfaces
{
    /// <summary>
    /// A request sent to a gateway whose answer is polled for.
    /// </summary>
    public interface IControlChannelRequestHandler<T>
    {
        bool ResultCollected();

        /// <summary>
        /// Takes the answer once it is collected; a failed request throws its error here.
        /// </summary>
        T GetResult();
    }
}
