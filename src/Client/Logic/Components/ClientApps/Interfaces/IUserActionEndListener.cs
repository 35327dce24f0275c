namespace Shared.Client.Logic.Components.ClientApps.Interfaces
{
    /// <summary>
    /// Told when a user action it started has ended, however it ended.
    /// </summary>
    public interface IUserActionEndListener
    {
        void UserActionFinished();
    }
}
