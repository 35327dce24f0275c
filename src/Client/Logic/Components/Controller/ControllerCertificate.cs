/*
 * Builds the secure storage name for a client certificate from a distinguished name and the
 * controller host, and checks whether such a certificate is stored.
 */
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller.Types;

namespace Shared.Client.Logic.Components.Controller
{
    public static class ControllerCertificate
    {
        public static string CreateCertificateStorageName(ControllerUrl controllerUrl, string distinguishedName)
        {
            // For example, distinguished name "abc" and host "ctrl" give "abc@ctrl".
            return distinguishedName + "@" + controllerUrl.Url.Host;
        }

        public static bool ClientCertificateExists(
            ControllerUrl controllerUrl,
            ISecureStorage secureStorage, 
            string distinguishedName)
        {
            var certificateStorageName = CreateCertificateStorageName(controllerUrl, distinguishedName);
            return secureStorage.FetchClientCertificate(certificateStorageName) != null;
        }
    }
}
