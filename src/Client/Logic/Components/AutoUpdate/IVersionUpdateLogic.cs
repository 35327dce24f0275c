namespace Shared.Client.Logic.Components.AutoUpdate
{
    /// <summary>
    /// Brings a newer client version to the user: told the update URL from the authorization
    /// data, it informs the interfaces and installs once the user confirms. Whether anything is
    /// downloaded or installed depends on the platform's implementation.
    /// </summary>
    public interface IVersionUpdateLogic
    {
        /// <summary>
        /// False when the implementation does nothing with the URL.
        /// </summary>
        bool TriggerVersionUpdate(string url);

        bool HasPendingVersionUpdate();

        void ConfirmVersionUpdate();

        /// <summary>
        /// False when nothing was started.
        /// </summary>
        bool StartUpdating();
    }
}
