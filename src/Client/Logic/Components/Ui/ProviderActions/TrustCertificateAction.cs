using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Service.Exceptions;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    /// <summary>
    /// Asks the user to trust the controller's CA certificate. A submit trusts it only when an
    /// interface set Accepted; otherwise the step just checks the certificate again, so the
    /// service, which resubmits without a user, never trusts a certificate on its own. The legacy
    /// interface has no form for it.
    /// </summary>
    public class TrustCertificateAction : LoginAction
    {
        public bool Accepted { get; set; }

        public override void ServiceResponse(IConfiguratorManager configuratorManager)
        {
            throw new ProviderNotSupportedException("The controller's CA certificate is not trusted; configure it as the trusted CA certificate.");
        }
    }
}
