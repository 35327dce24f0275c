/*
 * Applies, reports and clears the service configuration held by IConfiguratorManager: credentials,
 * controller URL, identity provider, a trusted CA certificate keyed by controller host, and an
 * authentication certificate. ParseConfigureParams converts the request through ConfiguratorParams
 * and runs one parse step per setting. Each step returns null when its input is absent, returns a
 * failure result when the input is invalid, and otherwise stores the value and reports success.
 * GetConfig builds one status entry per setting from what is stored. RemoveConfig clears every
 * setting, reading the controller host first because the CA certificate is stored under it.
 */
using Shared.Debug;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Shared.Client.App.Interfaces;
using Shared.Client.Factories;
using Shared.Client.Url;
using Shared.Service.Configurator.Contracts;
using Shared.Utility;

namespace Shared.Service.Configurator
{
    public class ConfigureParser
    {
        private readonly IConfiguratorManager _configuratorManager;

        /// <summary>
        /// These strings become the Identifier (serialized as "type") of the status entries that
        /// GetConfig returns.
        /// </summary>
        public const string ControllerUrlIdentifier = "controllerurl";
        public const string TrustedCertificateIdentifier = "trustedcertificatepath";
        public const string ProviderIdentifier = "identityprovider";
        public const string CredentialsIdentifier = "credentials";
        public const string AuthenticationCertificateIdentifier = "authenticationcertificatepath";

        public ConfigureParser(IConfiguratorManager configuratorManager)
        {
            _configuratorManager = configuratorManager;
        }

        public List<ParseResultContract> ParseConfigureParams(ConfigurationContract configurationContract)
        {
            ConfiguratorParams configParams = ConfiguratorParams.ParseFromContract(_configuratorManager, configurationContract);
            // Credentials, controller URL and provider are stored before the CA certificate is
            // parsed; the certificate step takes the controller URL of the request, or the stored
            // one when the request omits it.
            var parseResult = new List<ParseResultContract>
            {
                ParseCredentials(configParams.Username, configParams.Password),
                ParseControllerUrl(configParams.ControllerUrl),
                ParseProvider(configParams.ProviderName),
                ParseTrustedCertificatePath(configParams.TrustedCaPath, configParams.ControllerUrl),
                ParseAuthenticationCertificate(configParams.AuthenticationCertificatePath, configParams.AuthenticationCertificatePassword)
            };
            // Steps whose input was absent return null and are dropped here. For example, a
            // request with only a controller URL yields a list with a single success entry.
            parseResult.RemoveAll(contract => contract == null);
            return parseResult;
        }

        public GenericContract RemoveConfig()
        {
            // The host must be read before RemoveControllerUrl, because the CA certificate can
            // only be found by host once the URL itself is gone.
            string controllerHost = GetHostname(_configuratorManager.ServiceControllerUrl);
            _configuratorManager.RemoveControllerUrl();
            _configuratorManager.RemoveProvider();
            _configuratorManager.RemoveCredentials();
            _configuratorManager.RemoveCaCert(controllerHost);
            _configuratorManager.RemoveAuthenticationCertificateName();
            return new GenericContract { Success = true };
        }

        /// <summary>
        /// Entries come in a fixed order: controller URL, trusted certificate, provider, then
        /// credentials and authentication certificate unless ignoreAuthenticationParameters is set.
        /// </summary>
        public StoredConfigurationContract GetConfig(bool ignoreAuthenticationParameters)
        {
            var configs = new List<ConfigurationInformationContract>
            {
                GetControllerUrlResponse(),
                GetTrustedCertResponse(_configuratorManager.ServiceControllerUrl),
                GetProviderResponse()
            };
            if (!ignoreAuthenticationParameters)
            {
                configs.Add(GetCredentialsResponse());
                configs.Add(GetAuthenticationCertificateResponse());
            }
            return new StoredConfigurationContract { Configs = configs };
        }

        public ConfigurationInformationContract GetControllerUrlResponse()
        {
            var contract = new ConfigurationInformationContract
            {
                Identifier = ControllerUrlIdentifier,
                Configured = false,
                Response = "Controller URL is not configured"
            };
            // IsNullOrEmpty covers both an unset URL and one that does not normalize. On success,
            // Value holds only the host part, not the full stored URL.
            string controllerHost = GetHostname(_configuratorManager.ServiceControllerUrl);
            if (string.IsNullOrEmpty(controllerHost))
                return contract;
            contract.Configured = true;
            contract.Response = $"Controller URL set to '{controllerHost}'";
            contract.Value = controllerHost;
            return contract;
        }

        private ConfigurationInformationContract GetTrustedCertResponse(string storedControllerUrl)
        {
            var contract = new ConfigurationInformationContract
            {
                Identifier = TrustedCertificateIdentifier,
                Configured = false,
                Response = "Trusted CA certificate is not configured"
            };
            if (string.IsNullOrEmpty(storedControllerUrl))
                return contract;
            string controllerHost = GetHostname(storedControllerUrl);
            if (string.IsNullOrEmpty(controllerHost))
                return contract;
            // The certificate is looked up by host, so after the controller host changes, a
            // certificate stored for the old host no longer shows as configured.
            string storedCert = _configuratorManager.GetCaCert(controllerHost);
            if (string.IsNullOrEmpty(storedCert))
            {
                contract.Response = $"Trusted CA certificate is not configured for controller URL '{controllerHost}'";
                return contract;
            }

            contract.Configured = true;
            contract.Response = $"Trusted CA certificate is configured for controller URL '{controllerHost}'";
            return contract;
        }

        public ConfigurationInformationContract GetProviderResponse()
        {
            var contract = new ConfigurationInformationContract
            {
                Identifier = ProviderIdentifier,
                Configured = false,
                Response = "Identity provider is not configured"
            };
            string storedProvider = _configuratorManager.ServiceProvider;
            if (string.IsNullOrEmpty(storedProvider))
                return contract;
            contract.Configured = true;
            contract.Response = $"Identity provider is set to '{storedProvider}'";
            contract.Value = storedProvider;
            return contract;
        }

        private ConfigurationInformationContract GetCredentialsResponse()
        {
            var contract = new ConfigurationInformationContract
            {
                Identifier = CredentialsIdentifier,
                Configured = false
            };
            var credentials = _configuratorManager.GetCredentials();
            if (credentials == null || (string.IsNullOrEmpty(credentials.Username) && string.IsNullOrEmpty(credentials.Password))) {
                contract.Response = "Neither username nor password is configured";
                return contract;
            }

            // Only the username is echoed back; for the password, the response says only that one
            // exists.
            if (!string.IsNullOrEmpty(credentials.Username) && !string.IsNullOrEmpty(credentials.Password)) {
                contract.Configured = true;
                contract.Response = $"Username is set to '{credentials.Username}' and password exists";
                return contract;
            }

            if (!string.IsNullOrEmpty(credentials.Username) && string.IsNullOrEmpty(credentials.Password)) {
                contract.Response = $"Username is set to '{credentials.Username}' but no password exists";
                return contract;
            }

            // This is reached when a password exists but the username is empty. The entry stays
            // unconfigured, and Response keeps its default empty string.
            return contract;
        }

        private ConfigurationInformationContract GetAuthenticationCertificateResponse()
        {
            var contract = new ConfigurationInformationContract
            {
                Identifier = AuthenticationCertificateIdentifier,
                Configured = false,
                Response = "Authentication certificate is not configured"
            };
            string authenticationCertificateName = _configuratorManager.ServiceAuthenticationCertificateName;
            // A stored name whose certificate the manager can no longer return also counts as not
            // configured.
            if (string.IsNullOrEmpty(authenticationCertificateName) || _configuratorManager.GetAuthenticationCert(authenticationCertificateName) == null)
                return contract;
            contract.Configured = true;
            contract.Response = $"Authentication certificate with name '{authenticationCertificateName}' is configured";
            return contract;
        }

        /// <summary>
        /// Both values missing means the step is skipped with null. Exactly one missing is a
        /// failure and stores nothing. Both present replaces the stored credentials.
        /// </summary>
        private ParseResultContract ParseCredentials(string username, string password)
        {
            bool missingUsername = string.IsNullOrEmpty(username);
            bool missingPassword = string.IsNullOrEmpty(password);
            if (missingUsername && missingPassword)
            {
                Log.Debug("Username and password missing");
                return null;
            }

            if (missingUsername || missingPassword)
            {
                return new ParseResultContract
                {
                    Success = false,
                    Response = "Both username and password parameter are required to set credentials"
                };
            }
            var credentials = new Client.Tokens.Credentials(username, password);
            _configuratorManager.StoreCredentials(credentials);
            return new ParseResultContract { Success = true, Response = $"Credentials for username '{username}' set" };
        }

        private ParseResultContract ParseControllerUrl(string controllerUrl)
        {
            if (string.IsNullOrEmpty(controllerUrl))
            {
                Log.Debug("Controller URL missing");
                return null;
            }
            // The URL is valid only if it yields a host. The original string is stored, not the
            // normalized form.
            if (GetHostname(controllerUrl) == null)
                return new ParseResultContract { Success = false, Response = $"Controller URL '{controllerUrl}' is not valid" };
            _configuratorManager.ServiceControllerUrl = controllerUrl;
            return new ParseResultContract { Success = true, Response = $"Controller URL set to '{controllerUrl}'" };
        }

        private ParseResultContract ParseProvider(string provider)
        {
            if (string.IsNullOrEmpty(provider))
            {
                Log.Debug("Identity provider missing");
                return null;
            }
            _configuratorManager.ServiceProvider = provider;
            return new ParseResultContract { Success = true, Response = $"Identity provider set to '{provider}'" };
        }

        private ParseResultContract ParseTrustedCertificatePath(string certificatePath, string controllerUrl)
        {
            if (string.IsNullOrEmpty(certificatePath))
            {
                Log.Debug("Certificate path missing");
                return null;
            }

            // The CA certificate is keyed by controller host, so a valid URL is required.
            if (GetHostname(controllerUrl) == null)
                return new ParseResultContract
                {
                    Success = false,
                    Response = "A valid Controller URL is required before configuring trusted certificate"
                };

            // Checking the file first gives a clearer message than the exception the certificate
            // loader would raise.
            if (!File.Exists(certificatePath))
            {
                return new ParseResultContract
                {
                    Success = false,
                    Response = $"Could not locate certificate for path '{certificatePath}'"
                };
            }

            try
            {
                string controllerHost = GetHostname(controllerUrl);
                // The certificate is stored as Base64 of its raw encoded bytes under the
                // controller host. Any exception while reading or storing it becomes a failure
                // result rather than propagating.
                var certificate = new X509Certificate2(X509Certificate.CreateFromCertFile(certificatePath));
                string cert = Convert.ToBase64String(certificate.RawData);
                _configuratorManager.StoreCaCert(controllerHost, cert);

                return new ParseResultContract { Success = true, Response = $"CA certificate for URL '{controllerHost}' set" };
            }
            catch (Exception e)
            {
                return new ParseResultContract
                {
                    Success = false,
                    Response = $"Unable to set CA certificate, reason: '{e.Message}'"
                };
            }
        }

        /// <summary>
        /// Returns null when the normalizer returns null. Callers test this to decide whether a URL
        /// is usable.
        /// </summary>
        private static string GetHostname(string controllerUrl)
        {
            Uri uri = UrlFormatter.NormalizedControllerUrl(controllerUrl);
            return uri?.Host;
        }

        private ParseResultContract ParseAuthenticationCertificate(string authenticationCertificatePath, string authenticationCertificatePassword)
        {
            if(string.IsNullOrEmpty(authenticationCertificatePath))
            {
                Log.Debug("Authentication certificate path missing");
                return null;
            }

            if (!File.Exists(authenticationCertificatePath))
            {
                return new ParseResultContract
                {
                    Success = false,
                    Response = $"Could not locate certificate for path '{authenticationCertificatePath}'"
                };
            }

            try
            {
                // The manager stores the certificate and returns the name it is known by. That
                // name is recorded only after storing succeeds.
                string authenticationCertificateName = _configuratorManager.StoreAuthenticationCert(
                    authenticationCertificatePath,
                    authenticationCertificatePassword);
                _configuratorManager.ServiceAuthenticationCertificateName = authenticationCertificateName;
                return new ParseResultContract
                {
                    Success = true,
                    Response = $"Authentication certificate set to '{authenticationCertificateName}'"
                };
            }
            catch (System.Security.Cryptography.CryptographicException e)
            {
                return new ParseResultContract
                {
                    Success = false,
                    Response = e.Message
                };
            }
        }
    }
}
