using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Shared.Openssl;
using Xunit;

namespace Shared.Tests.Http
{
    /// <summary>
    /// The key pair and PKCS#12 path of OpenSslProvider, through the shim calls it makes.
    /// </summary>
    public class OpenSslShimTests
    {
        [Fact]
        public void AKeyPairAndTheSignedCertificateMakeAUsableClientPkcs12()
        {
            var ca = new TestCa("Client CA");
            // "<private>,<public>", split as OpenSslProvider does.
            var keyPair = OpenSslWrapper.shim_rsa_keygen(4096).Split(',');
            Assert.Equal(2, keyPair.Length);

            // The controller signs the public key.
            using var publicKey = RSA.Create();
            publicKey.ImportFromPem(keyPair[1]);
            Assert.Equal(4096, publicKey.KeySize);
            var request = new CertificateRequest("CN=device", publicKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var signedPem = ca.Sign(request).ExportCertificatePem();

            var p12 = OpenSslWrapper.shim_pkcs12_create(signedPem, keyPair[0]);
            using var certificate = X509CertificateLoader.LoadPkcs12(Convert.FromBase64String(p12), null);
            Assert.True(certificate.HasPrivateKey);
            Assert.Equal("CN=device", certificate.Subject);

            // The PKCS#12 serves as the client certificate of a TLS connection.
            var serverCa = new TestCa("Server CA");
            using var server = new LoopbackServer(serverCa.Issue("gateway.example"), (r, c) => null,
                requireClientCertificate: true);
            var handle = Bounded.Run(() => OpenSslWrapper.shim_connect("gateway.example", "127.0.0.1", server.Port, 5,
                true, false, p12, serverCa.Pem, "none", null, null, "1.0", out OpenSslError error));
            try
            {
                Assert.NotEqual(IntPtr.Zero, handle);
                // The server ends its side of the handshake after the client did.
                SpinWait.SpinUntil(() => server.LastClientCertificate != null, TimeSpan.FromSeconds(10));
                Assert.Equal("CN=device", server.LastClientCertificate?.Subject);
            }
            finally
            {
                OpenSslWrapper.shim_disconnect(handle);
            }
        }
    }
}
