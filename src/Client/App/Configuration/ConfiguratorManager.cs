using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Shared.Client.App.Interfaces;
using Shared.Client.Tokens;
using Shared.Cryptography.Interface.Certificate;
using Shared.Debug;

namespace Shared.Client.App.Configuration
{
    /// <summary>
    /// The headless service's configuration as one plain JSON file (configurator.json) in the
    /// settings folder, password included in clear text. The authentication certificate goes to
    /// the certificate manager; only its name is kept in the file.
    /// </summary>
    public class ConfiguratorManager : IConfiguratorManager
    {
        private readonly JsonSettingsFile<ConfigurationData> _file;
        private readonly ISecureStorage _secureStorage;
        private readonly ICertificateManager _certificateManager;

        public ConfiguratorManager(string settingsFolder, ISecureStorage secureStorage, ICertificateManager certificateManager)
        {
            // Every property reads or changes this one file; renaming it would leave settings
            // saved earlier unread.
            _file = new JsonSettingsFile<ConfigurationData>(settingsFolder, "configurator.json");
            _secureStorage = secureStorage;
            _certificateManager = certificateManager;
        }

        public string ServiceControllerUrl
        {
            get => _file.Read(data => data.ControllerUrl);
            set => _file.Change(data => data.ControllerUrl = value);
        }

        public string ServiceProvider
        {
            get => _file.Read(data => data.Provider);
            set => _file.Change(data => data.Provider = value);
        }

        public string ServiceAuthenticationCertificateName
        {
            get => _file.Read(data => data.AuthenticationCertificateName);
            set => _file.Change(data => data.AuthenticationCertificateName = value);
        }

        public Credentials GetCredentials()
        {
            // Null only when both parts are absent; with just one missing, the credentials still
            // come back with a null part.
            return _file.Read(data => data.Username == null && data.Password == null ? null : new Credentials(data.Username, data.Password));
        }

        public void StoreCredentials(Credentials credentials)
        {
            _file.Change(data =>
            {
                data.Username = credentials.Username;
                data.Password = credentials.Password;
            });
        }

        public string GetCaCert(string host)
        {
            // A null host is never looked up, because a Dictionary lookup with a null key throws.
            return _file.Read(data => host != null && data.CaCertificates.TryGetValue(host, out var certificate) ? certificate : null);
        }

        public void StoreCaCert(string host, string certificate)
        {
            // Replaces any certificate already stored for the host.
            _file.Change(data => data.CaCertificates[host] = certificate);
        }

        public void RemoveCaCert(string host)
        {
            // Returns early because Dictionary.Remove throws on a null key.
            if (host == null)
            {
                return;
            }

            _file.Change(data => data.CaCertificates.Remove(host));
        }

        public X509Certificate2 GetAuthenticationCert(string name)
        {
            // Exported with an empty password only to carry the private key into memory.
            var p12 = _certificateManager.GetP12(name, "");
            // Null when the manager has nothing under this name; Exportable keeps the private key
            // exportable from the loaded certificate.
            return p12 == null ? null : X509CertificateLoader.LoadPkcs12(p12, "", X509KeyStorageFlags.Exportable);
        }

        public string StoreAuthenticationCert(string path, string password)
        {
            // A missing file or a wrong password throws here, before anything is stored.
            var p12 = File.ReadAllBytes(path);
            using (var certificate = X509CertificateLoader.LoadPkcs12(p12, password))
            {
                if (!certificate.HasPrivateKey)
                {
                    throw new CryptographicException($"The certificate in '{path}' has no private key.");
                }

                // This simple name is the one GetAuthenticationCert later expects.
                var name = certificate.GetNameInfo(X509NameType.SimpleName, false);
                // Reached only after the private-key check, so a certificate without a key is
                // never stored.
                _certificateManager.StoreP12(name, p12, password);
                return name;
            }
        }

        public void RemoveControllerUrl()
        {
            _file.Change(data => data.ControllerUrl = null);
        }

        public void RemoveProvider()
        {
            _file.Change(data => data.Provider = null);
        }

        public void RemoveCredentials()
        {
            _file.Change(data =>
            {
                data.Username = null;
                data.Password = null;
            });
        }

        public void RemoveAuthenticationCertificateName()
        {
            _file.Change(data => data.AuthenticationCertificateName = null);
        }

        /// <summary>
        /// The configured CA certificates become trusted CA certificates of the secure storage, where
        /// the sign-in looks them up by host.
        /// </summary>
        public void ReloadConfiguration()
        {
            // Reloads from disk and copies the map, so the loop works on a snapshot and later
            // changes to the file data don't affect it.
            var caCertificates = _file.Reload(data => new Dictionary<string, string>(data.CaCertificates));

            foreach (var (host, certificate) in caCertificates)
            {
                Log.Info($"Trusting the configured CA certificate for '{host}'.");
                // The file holds base64 DER and the storage gets PEM, so the bytes are wrapped
                // under a CERTIFICATE label. Invalid base64 throws FormatException and leaves the
                // remaining hosts untrusted.
                _secureStorage.StoreCaCertificate(host, new string(PemEncoding.Write("CERTIFICATE", Convert.FromBase64String(certificate))));
            }
        }



        /// <summary>
        /// The Name values are the JSON keys: a property can be renamed, but a changed Name leaves
        /// stored values unread.
        /// </summary>
        [DataContract]
        private class ConfigurationData
        {
            [DataMember(Name = "controllerUrl")]
            public string ControllerUrl { get; set; }

            /// <summary>
            /// Stored as identityProvider, although the property is Provider.
            /// </summary>
            [DataMember(Name = "identityProvider")]
            public string Provider { get; set; }

            [DataMember(Name = "username")]
            public string Username { get; set; }

            [DataMember(Name = "password")]
            public string Password { get; set; }

            /// <summary>
            /// Base64 of the DER bytes, by controller host.
            /// </summary>
            [DataMember(Name = "caCertificates")]
            public Dictionary<string, string> CaCertificates { get; set; } = new Dictionary<string, string>();

            [DataMember(Name = "authenticationCertificateName")]
            public string AuthenticationCertificateName { get; set; }
        }
    }
}
