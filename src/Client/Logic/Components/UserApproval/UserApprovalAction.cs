using Shared.Client.Logic.Components.Ui.ProviderActions.Types;

namespace Shared.Client.Logic.Components.UserApproval
{
    /// <summary>
    /// Asks the user to approve the client's use of the device; the legacy interface has no form
    /// for it.
    /// </summary>
    public class UserApprovalAction : ProviderAction
    {
        public void Approve()
        {
            RaiseUserInput();
        }
    }
}
