using System;
using System.Buffers.Binary;
using System.Buffers.Text;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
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
        /// <summary>
        /// Each instance gets its own GUID-named folder under the temp path, so tests running side
        /// by side never share stored tokens, certificates or settings.
        /// </summary>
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
            // Only the DeviceInfo of the null provider is used; the rest of the sign-in data is
            // the local credentials provider.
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
            // Base64url without padding, as a JWT segment needs.
            string Part(string json) => Base64Url.EncodeToString(Encoding.UTF8.GetBytes(json));
            // The header declares no algorithm and the last segment is fixed text; only the first
            // two segments carry content.
            return $"{Part("{\"alg\":\"none\"}")}.{Part(payload)}.sig";
        }

        /// <summary>
        /// The time-based one-time password of a base32 seed now (RFC 6238: HMAC-SHA1, 30 s, 6 digits).
        /// </summary>
        public static string Totp(string secret)
        {
            // Each base32 character gives five bits, most significant first. The seed must hold
            // only these 32 uppercase characters: padding or lowercase makes IndexOf return -1,
            // whose binary text is 32 bits, not 5.
            var bits = string.Concat(secret.Select(c => Convert.ToString("ABCDEFGHIJKLMNOPQRSTUVWXYZ234567".IndexOf(c), 2).PadLeft(5, '0')));
            // Bits that do not fill a whole byte are dropped; a 16-character seed gives 80 bits,
            // so 10 key bytes.
            var key = Enumerable.Range(0, bits.Length / 8).Select(i => Convert.ToByte(bits.Substring(i * 8, 8), 2)).ToArray();
            var step = new byte[8];
            // The counter is the number of 30-second steps since the Unix epoch, as 8 big-endian
            // bytes; at 95 s it is 3.
            BinaryPrimitives.WriteInt64BigEndian(step, DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30);
            var hash = HMACSHA1.HashData(key, step);
            // Dynamic truncation. The low four bits of the last of the 20 hash bytes pick an
            // offset of 0 to 15, so the 4 bytes read always fit. The sign bit is cleared and the
            // last six decimal digits are kept, zero-padded: 1234 becomes "001234".
            return ((BinaryPrimitives.ReadInt32BigEndian(hash.AsSpan(hash[19] & 15)) & 0x7FFFFFFF) % 1000000).ToString("D6");
        }

        public void Dispose()
        {
            Api.CleanUp();
            // Directory.Delete throws on a missing folder, so one that was never created is
            // skipped.
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
        }
    }
}
