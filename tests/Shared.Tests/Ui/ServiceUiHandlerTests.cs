using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Shared.Client.App;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Login.ProviderActions;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Tokens;
using Shared.Service;
using Xunit;

namespace Shared.Tests.Ui
{
    public class ServiceUiHandlerTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void LoginErrorsAreReportedAndTheStepResubmittedAfterTheWait(bool newConfig)
        {
            var center = new ActionCenter(ClientType.Service);
            var handler = new ServiceUiHandler(center, new Configuration { ServiceControllerUrl = "https://configured" });
            var action = new ControllerUrlLoginAction
            {
                ControllerUrlDisplayString = "typed",
                ErrorMessage = new ErrorMessage(""),
                ControllerErrorMessage = new ErrorMessage("Invalid URL")
            };
            var submitted = new ManualResetEventSlim();
            action.OnUserInput += submitted.Set;

            // The handler waits inside the event, on the thread that requested the input.
            var request = Task.Run(() => center.RequestNewInput(action));
            Assert.True(SpinWait.SpinUntil(() => handler.GetLastErrors() != null, 5000));
            Assert.Equal(new[] { "Invalid URL" }, handler.GetLastErrors());
            // No submission within 200 ms shows that the step is held rather than retried at once.
            Assert.False(submitted.Wait(200));

            // A new configuration ends the wait and the step is submitted again as it was; after
            // Dispose nothing is submitted.
            if (newConfig)
            {
                handler.SetConfigRenewed();
            }
            else
            {
                handler.Dispose();
            }

            Assert.True(request.Wait(5000));
            Assert.Equal(newConfig, submitted.IsSet);
            // TryAutoLogin is set only when the step is submitted again.
            Assert.Equal(newConfig, action.TryAutoLogin);
            // The typed display string is kept. It is not replaced by the configured URL.
            Assert.Equal("typed", action.ControllerUrlDisplayString);
            // In the Dispose case this is a second Dispose, which must not throw.
            handler.Dispose();
        }

        [Fact]
        public void ANewConfigurationCutsOneWaitShortNotTheNext()
        {
            var center = new ActionCenter(ClientType.Service);
            var handler = new ServiceUiHandler(center, new Configuration());
            var action = new ControllerUrlLoginAction { ControllerErrorMessage = new ErrorMessage("Invalid URL") };
            var first = Task.Run(() => center.RequestNewInput(action));
            Assert.True(SpinWait.SpinUntil(() => handler.GetLastErrors() != null, 5000));
            // Ends only the first wait.
            handler.SetConfigRenewed();
            Assert.True(first.Wait(5000));

            // The step fails again: the retry waits its whole period.
            action.Authenticating = false;
            var second = Task.Run(() => center.RequestNewInput(action));
            // Still running after a second shows that the earlier renewal did not carry over to
            // this wait.
            Assert.False(second.Wait(1000));
            // Dispose releases the waiting request.
            handler.Dispose();
            Assert.True(second.Wait(5000));
        }

        [Fact]
        public void StepsTheConfigurationCannotAnswerAreReportedAsErrors()
        {
            Assert.Equal(new[] { "No credentials are configured." }, ReportedErrors(new CredentialsLoginAction()));
            Assert.Equal(new[] { "No identity provider is configured." }, ReportedErrors(new IdentityProviderLoginAction()));
            // The refusal is also the step's error, so the retry starts the step afresh instead of
            // sending no code.
            var onBoardingOtp = new OnBoardingOtpAction();
            Assert.Single(ReportedErrors(onBoardingOtp));
            Assert.True(ErrorMessage.HasError(onBoardingOtp.ErrorMessage));
            Assert.Equal(new[] { "Missing trusted CA certificate" }, ReportedErrors(new TrustCertificateAction()));
        }

        /// <summary>
        /// Uses a fresh handler with an empty configuration for each action. Dispose ends the wait,
        /// and the step must finish with Authenticating cleared.
        /// </summary>
        private static string[] ReportedErrors(ILoginAction action)
        {
            var center = new ActionCenter(ClientType.Service);
            var handler = new ServiceUiHandler(center, new Configuration());
            var request = Task.Run(() => center.RequestNewInput(action));
            Assert.True(SpinWait.SpinUntil(() => handler.GetLastErrors() != null, 5000));
            var errors = handler.GetLastErrors().ToArray();
            handler.Dispose();
            Assert.True(request.Wait(5000));
            Assert.False(action.Authenticating);
            return errors;
        }

        /// <summary>
        /// A configuration that holds only the values set on it and returns no certificates.
        /// Storing or removing certificates throws, so any such attempt fails the test.
        /// </summary>
        private class Configuration : IConfiguratorManager
        {
            public Credentials Credentials { get; set; }
            public string ServiceControllerUrl { get; set; }
            public string ServiceProvider { get; set; }
            public string ServiceAuthenticationCertificateName { get; set; }
            public Credentials GetCredentials() => Credentials;
            public void StoreCredentials(Credentials credentials) => Credentials = credentials;
            public string GetCaCert(string host) => null;
            public void StoreCaCert(string host, string certificate) => throw new NotSupportedException();
            public void RemoveCaCert(string host) => throw new NotSupportedException();
            public X509Certificate2 GetAuthenticationCert(string name) => null;
            public string StoreAuthenticationCert(string path, string password) => throw new NotSupportedException();
            public void RemoveControllerUrl() => ServiceControllerUrl = null;
            public void RemoveProvider() => ServiceProvider = null;
            public void RemoveCredentials() => Credentials = null;
            public void RemoveAuthenticationCertificateName() => ServiceAuthenticationCertificateName = null;
            public void ReloadConfiguration()
            {
            }
        }
    }
}
