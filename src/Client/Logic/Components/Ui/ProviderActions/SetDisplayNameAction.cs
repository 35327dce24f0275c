using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    /// <summary>
    /// Asks for the name the client shows for the user; the legacy interface has no form for it.
    /// </summary>
    public class SetDisplayNameAction : LoginAction
    {
        public string DisplayName { get; set; }

        /// <summary>
        /// The configuration holds no display name, so the prefilled one is submitted.
        /// </summary>
        public override void ServiceResponse(IConfiguratorManager configuratorManager)
        {
            Submit();
        }
    }
}
