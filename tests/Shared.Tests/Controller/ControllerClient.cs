using System;
using System.Buffers.Text;
using System.IO;
using System.Text;
using Shared.Client.App.Configuration;
using Shared.Client.DeviceClaims;
using Shared.Client.DeviceClaims.Implementations;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.Provider;
using Shared.Client.Tokens;

namespace Shared.Tests.Controller
{
    /// <summary>
    /// The client's controller side as the program wires it, on a settings folder of its own.
    /// </summary>
    internal sealed class ControllerClient : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "controller-client-" + Guid.NewGuid());
        public readonly SecureStorage Storage;
        public readonly TokenProvider Tokens = new TokenProvider();
        public readonly CertificateProvider Certificates;
        public readonly UntrustedClaimsHandler Claims =
            new UntrustedClaimsHandler(new NullSystemInformationProvider(), new DefaultOnDemandClaimProvider(), new NullDeviceScriptHandler());
        public readonly ControllerApi Api;
        public readonly ControllerLoginApi LoginApi;

        public ControllerClient()
        {
            Storage = new SecureStorage(Folder);
            Certificates = new CertificateProvider(Storage, Tokens);
            Api = new ControllerApi(Storage, Certificates, Tokens, Claims, 5);
            LoginApi = new ControllerLoginApi(Api, Certificates, Storage, Tokens);
        }

        public static LoginData LoginData(string username, string password)
        {
            return new LoginData(new NullSystemInformationProvider().DeviceInfo)
            {
                IdentityProvider = new CredentialProvider("local", "Local", true, CredentialProvider.ProviderType, null, null)
                {
                    Credentials = new Credentials(username, password)
                }
            };
        }

        /// <summary>
        /// A token of the controller's shape, unsigned.
        /// </summary>
        public static string Jwt(string payload)
        {
            string Part(string json) => Base64Url.EncodeToString(Encoding.UTF8.GetBytes(json));
            return $"{Part("{\"alg\":\"none\"}")}.{Part(payload)}.sig";
        }

        public void Dispose()
        {
            Api.CleanUp();
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
        }
    }
}
