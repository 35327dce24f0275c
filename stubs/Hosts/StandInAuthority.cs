// Stand-in hosts (not the product's servers): the certificate authority and token key that the
// stand-in controller and gateway share. Made fresh at each start and kept in memory only.
using System;
using System.Buffers.Text;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Shared.Utility.Json;

namespace StandIn.Hosts
{
    /// <summary>
    /// A CA with a server certificate for localhost (and 127.0.0.1), client certificates signed on
    /// request, and JWT-shaped tokens signed with HMAC-SHA256 under a key of its own. There is no
    /// revocation and no DEFLATE-compressed token.
    /// </summary>
    internal class StandInAuthority
    {
        private const string TokenHeader = "{\"alg\":\"HS256\",\"typ\":\"JWT\"}";
        private const string TimeFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";
        private const string ServerAuthentication = "1.3.6.1.5.5.7.3.1";
        private const string ClientAuthentication = "1.3.6.1.5.5.7.3.2";

        private readonly X509Certificate2 _ca;
        private readonly byte[] _tokenKey = RandomNumberGenerator.GetBytes(32);

        public StandInAuthority()
        {
            _ca = CreateCa("CN=Stand-in CA");
            CaCertificatePem = _ca.ExportCertificatePem();
            ServerCertificate = CreateServerCertificate("localhost");
        }

        public string CaCertificatePem { get; }

        /// <summary>
        /// CreateServerCertificate("localhost").
        /// </summary>
        public X509Certificate2 ServerCertificate { get; }

        /// <summary>
        /// Signs a client certificate for the subject; publicKeyPem is an RSA public key in PEM.
        /// Throws ArgumentException or CryptographicException for a key or name it cannot read.
        /// </summary>
        public string SignClientCertificate(string publicKeyPem, string distinguishedName)
        {
            using (var key = RSA.Create())
            {
                key.ImportFromPem(publicKeyPem);
                var request = new CertificateRequest(new X500DistinguishedName(distinguishedName), key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid(ClientAuthentication) }, false));
                using (var certificate = Issue(request))
                {
                    return certificate.ExportCertificatePem();
                }
            }
        }

        /// <summary>
        /// A client certificate with its private key for the user, named by CN and by UPN.
        /// </summary>
        public X509Certificate2 IssueUserCertificate(string user)
        {
            using (var key = RSA.Create(2048))
            {
                var request = new CertificateRequest($"CN={user}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var names = new SubjectAlternativeNameBuilder();
                names.AddUserPrincipalName(user);
                request.CertificateExtensions.Add(names.Build());
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid(ClientAuthentication) }, false));
                using (var certificate = Issue(request))
                {
                    return certificate.CopyWithPrivateKey(key);
                }
            }
        }

        /// <summary>
        /// Whether the certificate chains to this CA.
        /// </summary>
        public bool HasIssued(X509Certificate certificate)
        {
            if (certificate == null)
            {
                return false;
            }

            using (var chain = new X509Chain())
            {
                chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                chain.ChainPolicy.CustomTrustStore.Add(_ca);
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                return chain.Build(certificate as X509Certificate2 ?? X509CertificateLoader.LoadCertificate(certificate.GetRawCertData()));
            }
        }

        /// <summary>
        /// base64url(header).base64url(JSON payload).base64url(HMAC-SHA256 of the first two parts).
        /// </summary>
        public string CreateToken(object payload)
        {
            var signed = Encode(TokenHeader) + "." + Encode(Serializer.ToJson(payload));
            return signed + "." + Base64Url.EncodeToString(HMACSHA256.HashData(_tokenKey, Encoding.ASCII.GetBytes(signed)));
        }

        /// <summary>
        /// The payload of a token this authority signed; null for any other text.
        /// </summary>
        public T ReadToken<T>(string token) where T : class
        {
            var parts = token?.Split('.');
            if (parts == null || parts.Length != 3)
            {
                return null;
            }

            try
            {
                var expected = HMACSHA256.HashData(_tokenKey, Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]));
                if (!CryptographicOperations.FixedTimeEquals(expected, Base64Url.DecodeFromChars(parts[2])))
                {
                    return null;
                }

                return Serializer.ToObject<T>(Encoding.UTF8.GetString(Base64Url.DecodeFromChars(parts[1])));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// The token time format: UTC as yyyy-MM-ddTHH:mm:ss.fffZ.
        /// </summary>
        public static string FormatTime(DateTime utc)
        {
            return utc.ToString(TimeFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A missing or unreadable time counts as passed.
        /// </summary>
        public static bool HasPassed(string time)
        {
            return !DateTime.TryParseExact(time, TimeFormat, CultureInfo.InvariantCulture,
                       DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var parsed) ||
                   parsed <= DateTime.UtcNow;
        }

        /// <summary>
        /// A self-signed CA of its own for the subject (e.g. CN=Next CA), in PEM.
        /// </summary>
        public static string CreateCaPem(string subject)
        {
            using (var ca = CreateCa(subject))
            {
                return ca.ExportCertificatePem();
            }
        }

        private static X509Certificate2 CreateCa(string subject)
        {
            using (var key = RSA.Create(2048))
            {
                var request = new CertificateRequest(subject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
                request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
                return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            }
        }

        private static string Encode(string text)
        {
            return Base64Url.EncodeToString(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// CN=name with the names name and 127.0.0.1, with its private key.
        /// </summary>
        public X509Certificate2 CreateServerCertificate(string name)
        {
            using (var key = RSA.Create(2048))
            {
                var request = new CertificateRequest($"CN={name}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var names = new SubjectAlternativeNameBuilder();
                names.AddDnsName(name);
                names.AddIpAddress(IPAddress.Loopback);
                request.CertificateExtensions.Add(names.Build());
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid(ServerAuthentication) }, false));
                using (var certificate = Issue(request))
                using (var withKey = certificate.CopyWithPrivateKey(key))
                {
                    // Loaded again from PKCS#12 so that the key is usable by SslStream on every
                    // platform.
                    return X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pkcs12), null);
                }
            }
        }

        private X509Certificate2 Issue(CertificateRequest request)
        {
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
            request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(_ca, true, false));
            var serial = RandomNumberGenerator.GetBytes(16);
            serial[0] &= 0x7F;
            return request.Create(_ca, DateTimeOffset.UtcNow.AddDays(-1), _ca.NotAfter, serial);
        }
    }
}
