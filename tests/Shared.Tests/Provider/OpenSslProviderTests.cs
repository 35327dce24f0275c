using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Shared.Client.Logic.Provider;
using Shared.Tests.Http;
using Xunit;

namespace Shared.Tests.Provider
{
    public class OpenSslProviderTests
    {
        [Fact]
        public void AGeneratedKeyPairAndItsSignedCertificateMakeAPkcs12WithThePrivateKey()
        {
            var provider = new OpenSslProvider();
            var keyPair = provider.GenerateKeyPair();

            // The controller signs the public key.
            using var publicKey = RSA.Create();
            publicKey.ImportFromPem(keyPair.PublicKey);
            Assert.Equal(4096, publicKey.KeySize);
            var request = new CertificateRequest("CN=device", publicKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var signedPem = new TestCa("Client CA").Sign(request).ExportCertificatePem();

            var p12 = provider.CreateCertificate(keyPair, signedPem);
            using var certificate = X509CertificateLoader.LoadPkcs12(Convert.FromBase64String(p12), null);
            Assert.True(certificate.HasPrivateKey);
            Assert.Equal("CN=device", certificate.Subject);
        }
    }
}
