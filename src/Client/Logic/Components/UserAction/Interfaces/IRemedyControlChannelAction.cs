namespace Shared.Client.Logic.Components.UserAction.Interfaces
{
    /// <summary>
    /// A remedy a gateway asks the user for; ActionIdentifier links the user's response to the
    /// request.
    /// </summary>
    public interface IRemedyControlChannelAction : IConsumable
    {
        string Message { get; }

        string ActionIdentifier { get; }
    }
}
