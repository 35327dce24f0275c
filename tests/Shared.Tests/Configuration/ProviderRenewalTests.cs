using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Shared.Client.App;
using Shared.Client.Factories;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Tokens;
using Shared.Cryptography;
using Shared.Service;
using StandIn.Hosts;
using Xunit;

namespace Shared.Tests.Configuration
{
    public class ProviderRenewalTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "provider-renewal-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        [Fact]
        public void ServiceAnswersTheRenewalPromptFromTheConfiguredCredentials()
        {
            var configuratorManager = new SettingsFolderFactory(_folder).CreateConfiguratorManager(null);
            configuratorManager.StoreCredentials(new Credentials("ann", "new-secret"));
            var actionCenter = new ActionCenter(ClientType.Service);
            using (new ServiceUiHandler(actionCenter, configuratorManager))
            {
                var provider = (CredentialProvider)IdentityProvider.CreateDefaultProviderFromType("local", "Local", true, "credentials", null);
                provider.Credentials = new Credentials("ann", "old-secret");
                var handler = new ProviderHandlerFactory().CreateProviderHandler(actionCenter, provider);
                var completed = false;

                handler.RenewToken(60, () => completed = true, true);

                Assert.True(completed);
                Assert.Equal("new-secret", ((CredentialProvider)handler.Provider).Credentials.Password);
                Assert.Equal("old-secret", provider.Credentials.Password);
                Assert.Empty(actionCenter.GetPendingConsumerActions());

                provider.CopySettings(handler.Provider);
                Assert.Equal("new-secret", provider.Credentials.Password);
            }
        }

        [Fact]
        public void ServiceAnswersTheCertificateRenewalPromptFromTheConfiguredCertificate()
        {
            var p12 = Path.Combine(Directory.CreateDirectory(_folder).FullName, "user.p12");
            using (var hosts = new StandInHosts("ann", "secret"))
            {
                File.WriteAllBytes(p12, hosts.CreateUserCertificate());
            }

            var configuratorManager = new SettingsFolderFactory(_folder).CreateConfiguratorManager(new CertificateManager("renewal-tests"));
            configuratorManager.ServiceAuthenticationCertificateName = configuratorManager.StoreAuthenticationCert(p12, "secret");
            var actionCenter = new ActionCenter(ClientType.Service);
            using (new ServiceUiHandler(actionCenter, configuratorManager))
            {
                var provider = IdentityProvider.CreateDefaultProviderFromType("certificate", "Certificate", false, "certificate", null);
                var handler = new ProviderHandlerFactory().CreateProviderHandler(actionCenter, provider);
                var completed = false;

                handler.RenewToken(60, () => completed = true, true);

                Assert.True(completed);
                Assert.Equal("ann", ((CertificateIdentityProvider)handler.Provider).Certificate.GetNameInfo(X509NameType.UpnName, false));
            }
        }
    }
}
