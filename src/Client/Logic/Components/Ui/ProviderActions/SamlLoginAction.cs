using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Service.Exceptions;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    /// <summary>
    /// Waits while the user signs in on the external page that was opened; a submit (Continue)
    /// signs in again. The legacy interface has no form for it.
    /// </summary>
    public class SamlLoginAction : LoginAction
    {
        /// <summary>
        /// The service has no browser. The refusal is also the step's error, so that the service's
        /// retry starts the step afresh instead of signing in.
        /// </summary>
        public override void ServiceResponse(IConfiguratorManager configuratorManager)
        {
            const string message = "The service cannot sign in on an external page; configure another identity provider.";
            ErrorMessage = new ErrorMessage(message);
            throw new ProviderNotSupportedException(message);
        }
    }
}
