/*
 * Implements the update interface as a no-op: triggering and starting return false, no update is
 * ever pending, and confirmation does nothing.
 */
namespace Shared.Client.Logic.Components.AutoUpdate
{
    public class NullVersionUpdateLogic : IVersionUpdateLogic
    {
        public bool TriggerVersionUpdate(string url)
        {
            return false;
        }

        public bool HasPendingVersionUpdate()
        {
            return false;
        }

        public void ConfirmVersionUpdate()
        {
        }

        public bool StartUpdating()
        {
            return false;
        }
    }
}
