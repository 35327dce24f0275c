using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.Logic.IdentityProviders.Handler
{
    /// <summary>
    /// Makes the handler that renews a provider's sign-in through the action center.
    /// </summary>
    public class ProviderHandlerFactory
    {
        public ProviderHandler CreateProviderHandler(ActionCenter actionCenter, IdentityProvider identityProvider)
        {
            return new ProviderHandler(actionCenter, identityProvider);
        }
    }
}
