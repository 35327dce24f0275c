using System;
using System.IO;
using Shared.Client.App.Configuration;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Tokens;
using Xunit;

namespace Shared.Tests.Configuration
{
    public class SettingsTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        private static CredentialProvider Provider(bool rememberMe, string password)
        {
            var provider = (CredentialProvider)IdentityProvider.CreateDefaultProviderFromType("local", "Local", true, "credentials", null);
            provider.SetRememberMe(rememberMe);
            provider.Credentials = new Credentials("ann", password);
            return provider;
        }

        [Fact]
        public void SelectedProviderAndRememberedCredentialsSurviveARestartUntilRemoved()
        {
            var storage = new SecureStorage(_folder);
            new SettingsManager(_folder, storage, false).SetSelectedProvider(Provider(true, "secret"));

            var restartedStorage = new SecureStorage(_folder);
            var settings = new SettingsManager(_folder, restartedStorage, false);
            var restored = Assert.IsType<CredentialProvider>(settings.GetSelectedProvider());
            Assert.Equal("local", restored.Name);
            Assert.True(restored.RememberMe);
            Assert.Equal("secret", restored.Credentials.Password);

            restartedStorage.RemoveCredentials();
            Assert.Null(((CredentialProvider)settings.GetSelectedProvider()).Credentials.Password);

            // Turning remember-me off forgets credentials stored before.
            settings.SetSelectedProvider(Provider(true, "again"));
            settings.SetSelectedProvider(Provider(false, "again"));
            Assert.Null(restartedStorage.FetchCredentials());
        }

        [Fact]
        public void NextCaBecomesCurrentAndCookiesMoveToTheNewPrefix()
        {
            ISecureStorage storage = new SecureStorage(_folder);
            storage.StoreCaCertificate("ctl", "old-ca");
            storage.StoreNextCaCertificate("ctl", "new-ca");
            storage.StoreOnBoardingCookie("onboardingcookie-aa-local-ann", "cookie");
            storage.StoreOnBoardingCookie("other-key", "kept");

            storage.MigrateNextCaCertificate("ctl", "onboardingcookie-aa", "onboardingcookie-bb");

            var restarted = new SecureStorage(_folder);
            Assert.Equal("new-ca", restarted.FetchCaCertificate("ctl"));
            Assert.Null(restarted.FetchNextCaCertificate("ctl"));
            Assert.Equal("cookie", restarted.FetchOnBoardingCookie("onboardingcookie-bb-local-ann"));
            Assert.Null(restarted.FetchOnBoardingCookie("onboardingcookie-aa-local-ann"));
            Assert.Equal("kept", restarted.FetchOnBoardingCookie("other-key"));
        }
    }
}
