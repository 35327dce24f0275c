using Shared.Client.App.Interfaces;
using Shared.Client.Url;
using Shared.Service.Configurator.Contracts;

namespace Shared.Service.Configurator
{
    /// <summary>
    /// Sign-in settings built from a configuration contract and the manager's current values.
    /// </summary>
    public struct ConfiguratorParams
    {
        public string ControllerUrl;
        public string ProviderName;
        public string Username;
        public string Password;
        public string TrustedCaPath;
        public string AuthenticationCertificatePath;
        public string AuthenticationCertificatePassword;

        public static ConfiguratorParams ParseFromContract(IConfiguratorManager configuratorManager, ConfigurationContract contract)
        {
            // Take the current controller url, or overwrite if set in configuration.
            var controllerUrl = contract.ControllerUrl ?? configuratorManager.ServiceControllerUrl;

            // Parse the controller url to cleaned version.
            UrlFormatter.NormalizedControllerUrl(controllerUrl, out var cleanedUrl);

            string configControllerProvider = null;
            // An empty or unparsable URL leaves no provider from the URL.
            if (!string.IsNullOrEmpty(cleanedUrl))
            {
                // Try to parse a provider from the controller url.
                var urlConfig = UrlFormatter.ParseUrlConfig(cleanedUrl);
                configControllerProvider = urlConfig?.IdentityProviderName;
            }

            // Take the current provider, or overwrite if set in configuration or provided in controller url.
            var configuredProvider = contract.IdentityProvider ?? configControllerProvider;

            return new ConfiguratorParams
            {
                ControllerUrl = controllerUrl,
                ProviderName = configuredProvider,
                Password = contract.Password,
                Username = contract.Username,
                TrustedCaPath = contract.TrustedCertificatePath,
                AuthenticationCertificatePath = contract.AuthenticationCertificatePath,
                AuthenticationCertificatePassword = contract.AuthenticationCertificatePassword
            };
        }
    }
}
