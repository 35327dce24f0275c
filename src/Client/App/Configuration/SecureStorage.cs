using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Shared.Client.App.Interfaces;
using Shared.Client.Tokens;
using Shared.Debug;

namespace Shared.Client.App.Configuration
{
    /// <summary>
    /// The secure storage as one plain JSON file (securestorage.json) in the settings folder. The
    /// file is not encrypted: it is only as safe as the folder's permissions.
    /// </summary>
    public class SecureStorage : ISecureStorage
    {
        private readonly JsonSettingsFile<StorageData> _file;

        public SecureStorage(string settingsFolder)
        {
            // Every store lives in this one file, so Wipe removes all of them together.
            _file = new JsonSettingsFile<StorageData>(settingsFolder, "securestorage.json");
        }

        public string FetchCaCertificate(string host)
        {
            // Null for an unknown or null host.
            return _file.Read(data => Find(data.CaCertificates, host));
        }

        public void StoreCaCertificate(string host, string certificate)
        {
            // Overwrites any certificate already stored for the host.
            _file.Change(data => data.CaCertificates[host] = certificate);
        }

        public bool VerifyCertificate(string certificate)
        {
            // Compared by thumbprint rather than text, so differences in PEM line breaks don't
            // matter.
            var thumbprint = Thumbprint(certificate);
            if (thumbprint == null)
            {
                return false;
            }

            // Matches a CA certificate stored for any host, whatever its host is; stored entries
            // that don't parse never match.
            return _file.Read(data => data.CaCertificates.Values.Any(stored => Thumbprint(stored) == thumbprint));
        }

        public string FetchNextCaCertificate(string host)
        {
            return _file.Read(data => Find(data.NextCaCertificates, host));
        }

        public void StoreNextCaCertificate(string host, string certificate)
        {
            _file.Change(data => data.NextCaCertificates[host] = certificate);
        }

        /// <summary>
        /// One change does two things: the host's next CA certificate becomes its current one, and
        /// cookies keyed under the old prefix move to the new one.
        /// </summary>
        public void MigrateNextCaCertificate(string host, string oldOnBoardingPrefix, string newOnBoardingPrefix)
        {
            _file.Change(data =>
            {
                // With no next certificate pending, the current one stays.
                if (data.NextCaCertificates.Remove(host, out var next))
                {
                    data.CaCertificates[host] = next;
                }

                // The keys are listed first because a dictionary can't change while it is
                // enumerated. The match is ordinal and case-sensitive: moving "a:" to "b:" turns
                // key "a:x" into "b:x".
                foreach (var key in data.OnBoardingCookies.Keys.Where(key => key.StartsWith(oldOnBoardingPrefix, StringComparison.Ordinal)).ToList())
                {
                    data.OnBoardingCookies.Remove(key, out var cookie);
                    // A moved cookie replaces any cookie already under the new key.
                    data.OnBoardingCookies[newOnBoardingPrefix + key.Substring(oldOnBoardingPrefix.Length)] = cookie;
                }
            });
        }

        public string FetchOnBoardingCookie(string key)
        {
            return _file.Read(data => Find(data.OnBoardingCookies, key));
        }

        public void StoreOnBoardingCookie(string key, string value)
        {
            _file.Change(data => data.OnBoardingCookies[key] = value);
        }

        public string FetchClientCertificate(string storageName)
        {
            return _file.Read(data => Find(data.ClientCertificates, storageName));
        }

        public void StoreClientCertificate(string storageName, string certificate)
        {
            _file.Change(data => data.ClientCertificates[storageName] = certificate);
        }

        public void RemoveClientCertificate(string storageName)
        {
            _file.Change(data => data.ClientCertificates.Remove(storageName));
        }

        public string GetSpaConfig()
        {
            return _file.Read(data => data.SpaConfig);
        }

        public void StoreSpaConfig(string spaConfig)
        {
            _file.Change(data => data.SpaConfig = spaConfig);
        }

        public void ClearSpaConfig()
        {
            _file.Change(data => data.SpaConfig = null);
        }

        /// <summary>
        /// The credentials remembered for the selected identity provider, or null.
        /// </summary>
        public Credentials FetchCredentials()
        {
            return _file.Read(data => data.Credentials);
        }

        public void StoreCredentials(Credentials credentials)
        {
            _file.Change(data => data.Credentials = credentials);
        }

        public void RemoveCredentials()
        {
            _file.Change(data => data.Credentials = null);
        }

        public void Wipe()
        {
            // CA certificates, cookies, client certificates, the SPA config and credentials all go
            // at once.
            _file.Clear();
            Log.Info("Secure storage wiped.");
        }


        /// <summary>
        /// A null key gives null instead of the exception a Dictionary lookup would throw.
        /// </summary>
        private static string Find(Dictionary<string, string> values, string key)
        {
            return key != null && values.TryGetValue(key, out var value) ? value : null;
        }

        /// <summary>
        /// Null when the text is not a PEM certificate.
        /// </summary>
        private static string Thumbprint(string pem)
        {
            if (string.IsNullOrEmpty(pem))
            {
                return null;
            }

            try
            {
                // Text that holds no PEM certificate throws CryptographicException, which becomes
                // null below.
                using (var certificate = X509Certificate2.CreateFromPem(pem))
                {
                    return certificate.Thumbprint;
                }
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        /// <summary>
        /// The Name values are the JSON keys; changing one leaves stored data unread.
        /// </summary>
        [DataContract]
        private class StorageData
        {
            [DataMember(Name = "caCertificates")]
            public Dictionary<string, string> CaCertificates { get; set; } = new Dictionary<string, string>();

            [DataMember(Name = "nextCaCertificates")]
            public Dictionary<string, string> NextCaCertificates { get; set; } = new Dictionary<string, string>();

            [DataMember(Name = "onBoardingCookies")]
            public Dictionary<string, string> OnBoardingCookies { get; set; } = new Dictionary<string, string>();

            [DataMember(Name = "clientCertificates")]
            public Dictionary<string, string> ClientCertificates { get; set; } = new Dictionary<string, string>();

            [DataMember(Name = "spaConfig")]
            public string SpaConfig { get; set; }

            [DataMember(Name = "credentials")]
            public Credentials Credentials { get; set; }
        }
    }
}
