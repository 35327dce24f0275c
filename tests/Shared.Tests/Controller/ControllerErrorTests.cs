using System;
using System.Threading;
using Shared.Client.Logic.Components.Controller.Exceptions;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Resources;
using Shared.Http;
using Shared.Tests.Http;
using StandIn.Hosts;
using Xunit;

namespace Shared.Tests.Controller
{
    /// <summary>
    /// The sign-in against a controller that answers with errors: what the user is told, and
    /// that no token of a failed sign-in is kept.
    /// </summary>
    public class ControllerErrorTests
    {
        /// <summary>
        /// One authority for the whole class; only its PEM is served, from the CA endpoint.
        /// </summary>
        private static readonly StandInAuthority ErrorCa = new StandInAuthority();

        /// <summary>
        /// "X" is passed as is to LoopbackServer.Respond.
        /// </summary>
        internal static HttpResponse Reply(int status, string body) => LoopbackServer.Respond(status, "X", body);

        /// <summary>
        /// JsonConvert.ToString quotes and escapes the PEM, so its line breaks stay valid inside
        /// the JSON string.
        /// </summary>
        internal static HttpResponse Ca(StandInAuthority ca) => Reply(200, $"{{\"certificate\":{Newtonsoft.Json.JsonConvert.ToString(ca.CaCertificatePem)}}}");

        [Theory]
        [InlineData(404, "{}", "NotAController")]
        [InlineData(500, "{}", "InternalError")]
        [InlineData(406, "{\"minSupportedVersion\":2,\"maxSupportedVersion\":3}", "ApiIncompatibleError")]
        public void RegisteringAControllerMapsItsRefusal(int status, string body, string expected)
        {
            // Every request gets the same reply, so the first call made while registering is
            // already refused.
            using var server = new LoopbackServer(null, (request, contract) => Reply(status, body));
            using var client = new ControllerClient();

            var error = Assert.Throws<ErrorMessageException>(() => Bounded.Run(() =>
            {
                client.LoginApi.SetNewController(new ControllerUrl(new Uri($"http://127.0.0.1:{server.Port}/")), out _);
                return true;
            }));

            // The exception carries the localized text of the key, not the key itself.
            Assert.Equal(I18NHelper.Localize(expected), error.Message);
        }

        [Fact]
        public void AControllerRejectingTheVersionItReportsFailsTheProviderListAfterOneRetry()
        {
            var asked = 0;
            using var server = new LoopbackServer(null, (request, contract) =>
            {
                // Every path but the provider list gets the CA, so registration succeeds and only
                // the list is refused.
                if (request.Uri.ToString() != "/identity-providers/")
                {
                    return Ca(ErrorCa);
                }

                Interlocked.Increment(ref asked);
                // A 406 naming a newer version makes the client ask again once. The count of 2
                // shows one retry and no more.
                return Reply(406, "{\"maxSupportedVersion\":4}");
            });
            using var client = new ControllerClient();

            Assert.Throws<ControllerApiVersionIncompatibleException>(() => Bounded.Run(() =>
            {
                client.LoginApi.SetNewController(new ControllerUrl(new Uri($"http://127.0.0.1:{server.Port}/")), out _);
                return client.LoginApi.GetProviders();
            }));
            Assert.Equal(2, asked);
        }

        [Theory]
        [InlineData(401, "{\"message\":\"no\"}", 200, "denied")]
        [InlineData(412, "{\"message\":\"no\",\"otpRequired\":false}", 200, "OnBoardingFailedError")]
        [InlineData(412, "{\"message\":\"no\",\"otpRequired\":true,\"otpMessage\":\"enrol\"}", 200, "otp enrol")]
        [InlineData(406, "{\"maxSupportedVersion\":4}", 200, "ApiIncompatibleError")]
        [InlineData(200, null, 402, "LicenseError")]
        [InlineData(200, null, 200, "NoEntitlementToken")]
        public void AFailedSignInIsReportedAndKeepsNoToken(int authStatus, string authBody, int authzStatus, string expected)
        {
            var claims = ControllerClient.Jwt("{\"tokenId\":\"t1\",\"distinguishedName\":\"CN=user\",\"plainClaims\":{}}");
            using var server = new LoopbackServer(null, (request, contract) =>
            {
                switch (request.Uri.ToString())
                {
                    case "/certificate-authority/ca/":
                        return Ca(ErrorCa);
                    case "/authentication/":
                        // A null body means authentication succeeds, so the failure of the last
                        // two rows comes from the authorization reply: 402 for the license, no
                        // sites for a missing entitlement.
                        return Reply(authStatus, authBody ?? $"{{\"claimsToken\":\"{claims}\",\"onDemandClaims\":[],\"customScriptChecksums\":[]}}");
                    default:
                        return Reply(authzStatus, "{\"sites\":[]}");
                }
            });
            using var client = new ControllerClient();

            // The rows raise different exception types, so any is accepted and told apart by its
            // message.
            var error = Assert.ThrowsAny<Exception>(() => Bounded.Run(() =>
            {
                client.LoginApi.SetNewController(new ControllerUrl(new Uri($"http://127.0.0.1:{server.Port}/")), out _);
                client.LoginApi.Login(ControllerClient.LoginData("user", "secret"), new AuthenticationDisplayMessages("denied"));
                return true;
            }));

            // The provider's own wording for a refused password; the on-boarding OTP request
            // carries the controller's text.
            Assert.Equal(I18NHelper.Localize(expected), error is OnBoardingOtpException otp ? "otp " + otp.OtpMessage : error.Message);
            // Both tokens stay null even when authentication itself succeeded and only
            // authorization failed.
            Assert.Null(client.Tokens.ClaimsToken);
            Assert.Null(client.Tokens.AuthorizationData);
        }
    }
}
