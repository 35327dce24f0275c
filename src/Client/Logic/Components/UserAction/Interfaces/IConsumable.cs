namespace Shared.Client.Logic.Components.UserAction.Interfaces
{
    /// <summary>
    /// Something to show the user after sign-in, such as the message of the day or a remedy.
    /// </summary>
    public interface IConsumable
    {
    }
}
