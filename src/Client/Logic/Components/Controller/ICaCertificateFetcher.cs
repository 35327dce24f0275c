using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Components.Controller
{
    /// <summary>
    /// Fetches the controller's CA certificates (PEM). The current one is fetched before any CA
    /// is known, so its TLS connection is not validated.
    /// </summary>
    public interface ICaCertificateFetcher
    {
        string GetCaCertificate(ControllerUrl controllerUrl);

        /// <summary>
        /// Throws HttpNotFoundException when the controller has no next CA.
        /// </summary>
        string GetNextCaCertificate(ClaimsToken claimsToken);
    }
}
