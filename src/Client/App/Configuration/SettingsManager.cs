using System;
using System.Runtime.Serialization;
using Shared.Base.Types;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.IdentityProviders.Interfaces;
using Shared.Debug;

namespace Shared.Client.App.Configuration
{
    /// <summary>
    /// The client settings as one plain JSON file (settings.json) in the settings folder. The
    /// credentials of a selected provider with remember-me on go to the secure storage instead.
    /// </summary>
    public class SettingsManager : ISettingsManager
    {
        private readonly JsonSettingsFile<SettingsData> _file;
        private readonly SecureStorage _secureStorage;

        public SettingsManager(string settingsFolder, SecureStorage secureStorage, bool isService)
        {
            _file = new JsonSettingsFile<SettingsData>(settingsFolder, "settings.json");
            _secureStorage = secureStorage;
            IsService = isService;
        }

        /// <summary>
        /// Not kept in the file; each instance starts with a new TimeoutSettings.
        /// </summary>
        public TimeoutSettings TimeoutSettings { get; } = new TimeoutSettings();

        public bool IsService { get; }

        public bool AutoStart
        {
            get => _file.Read(data => data.AutoStart);
            set => _file.Change(data => data.AutoStart = value);
        }

        public string DisplayName
        {
            get => _file.Read(data => data.DisplayName);
            set => _file.Change(data => data.DisplayName = value);
        }

        public Uri ControllerUrl
        {
            // new Uri throws for a stored string that is not an absolute URI.
            get => _file.Read(data => data.ControllerUrl == null ? null : new Uri(data.ControllerUrl));
            // OriginalString keeps the URL as it was given, so it reads back unchanged.
            set => _file.Change(data => data.ControllerUrl = value?.OriginalString);
        }

        /// <summary>
        /// Read-only here; this class never writes PreferredProvider or DefaultRememberMe.
        /// </summary>
        public string PreferredProvider => _file.Read(data => data.PreferredProvider);

        public bool DefaultRememberMe => _file.Read(data => data.DefaultRememberMe);

        public bool HasPendingVersionUpdate
        {
            get => _file.Read(data => data.HasPendingVersionUpdate);
            set => _file.Change(data => data.HasPendingVersionUpdate = value);
        }

        /// <summary>
        /// Set-only; reading goes through GetSelectedProvider, which rebuilds the provider.
        /// </summary>
        public IdentityProvider SelectedProvider
        {
            set => SetSelectedProvider(value);
        }

        public IdentityProvider GetSelectedProvider()
        {
            var stored = _file.Read(data => data.SelectedProvider);
            if (stored == null)
            {
                return null;
            }

            // Rebuilt from the stored fields alone; nothing else the provider held survives.
            var provider = IdentityProvider.CreateDefaultProviderFromType(stored.Name, stored.DisplayName, stored.IsDefault, stored.Type, stored.RedirectUrl, stored.Id);
            (provider as IRememberMe)?.SetRememberMe(stored.RememberMe);
            // Stored credentials are fetched only when remember-me was saved as on.
            if (provider is CredentialProvider credentialProvider && stored.RememberMe)
            {
                // With nothing in the secure storage, the provider keeps the credentials it was
                // created with.
                credentialProvider.Credentials = _secureStorage.FetchCredentials() ?? credentialProvider.Credentials;
            }

            return provider;
        }

        /// <summary>
        /// Remember-me on keeps the provider's credentials when they hold a password; remember-me
        /// off forgets any kept credentials.
        /// </summary>
        public void SetSelectedProvider(IdentityProvider provider)
        {
            // Written before the secure storage is touched, so the choice is saved even if storing
            // the credentials throws; a provider without remember-me is saved with it off.
            _file.Change(data => data.SelectedProvider = provider == null ? null : new StoredProvider
            {
                Name = provider.Name,
                DisplayName = provider.DisplayName,
                IsDefault = provider.IsDefault,
                Type = provider.Type,
                RedirectUrl = provider.RedirectUrl,
                Id = provider.Id,
                RememberMe = (provider as IRememberMe)?.RememberMe ?? false
            });

            // Providers without remember-me leave the secure storage untouched.
            if (!(provider is IRememberMe rememberMe))
            {
                return;
            }

            if (!rememberMe.RememberMe)
            {
                _secureStorage.RemoveCredentials();
            }
            else if (provider is CredentialProvider credentialProvider && !string.IsNullOrEmpty(credentialProvider.Credentials.Password))
            {
                // Credentials without a password are not stored, so credentials kept earlier stay.
                _secureStorage.StoreCredentials(credentialProvider.Credentials);
            }
        }

        public void Wipe()
        {
            // Clears only settings.json; the secure storage is wiped on its own.
            _file.Clear();
            Log.Info("Settings wiped.");
        }



        /// <summary>
        /// The Name values are the JSON keys; changing one leaves stored settings unread.
        /// </summary>
        [DataContract]
        private class SettingsData
        {
            [DataMember(Name = "autoStart")]
            public bool AutoStart { get; set; }

            [DataMember(Name = "displayName")]
            public string DisplayName { get; set; }

            [DataMember(Name = "controllerUrl")]
            public string ControllerUrl { get; set; }

            [DataMember(Name = "selectedProvider")]
            public StoredProvider SelectedProvider { get; set; }

            [DataMember(Name = "preferredProvider")]
            public string PreferredProvider { get; set; }

            [DataMember(Name = "defaultRememberMe")]
            public bool DefaultRememberMe { get; set; }

            [DataMember(Name = "hasPendingVersionUpdate")]
            public bool HasPendingVersionUpdate { get; set; }
        }

        [DataContract]
        private class StoredProvider
        {
            [DataMember(Name = "name")]
            public string Name { get; set; }

            [DataMember(Name = "displayName")]
            public string DisplayName { get; set; }

            /// <summary>
            /// Stored under "default", not "isDefault".
            /// </summary>
            [DataMember(Name = "default")]
            public bool IsDefault { get; set; }

            [DataMember(Name = "type")]
            public string Type { get; set; }

            [DataMember(Name = "redirectUrl")]
            public string RedirectUrl { get; set; }

            /// <summary>
            /// Nullable, so a provider without an id comes back with a null id.
            /// </summary>
            [DataMember(Name = "id")]
            public Guid? Id { get; set; }

            [DataMember(Name = "rememberMe")]
            public bool RememberMe { get; set; }
        }
    }
}
