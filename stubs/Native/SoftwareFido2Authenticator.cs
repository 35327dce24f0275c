// Stand-in for the device's FIDO2 authenticator (not a real one, no libfido2 or platform API):
// a software authenticator that keeps one P-256 key in memory for the process's lifetime.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Shared.Utility.Json;

namespace Shared.FIDO2
{
    /// <summary>
    /// Registering makes a new key and answers with its credential id, public key (SubjectPublicKeyInfo)
    /// and a signature of the challenge; signing answers with the credential id and a signature.
    /// The answer is JSON with base64 values. It asks no user and keeps nothing across restarts.
    /// </summary>
    public class SoftwareFido2Authenticator : IFIDO2Communication, IDisposable
    {
        private readonly object _lock = new object();
        private ECDsa _key;
        private string _credentialId;

        public string Respond(string challenge, bool isRegistrationFlow)
        {
            lock (_lock)
            {
                if (isRegistrationFlow)
                {
                    _key?.Dispose();
                    _key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
                    _credentialId = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
                }
                else if (_key == null)
                {
                    throw new IOException("No FIDO2 credential is registered on this authenticator.");
                }

                var answer = new Dictionary<string, string>
                {
                    { "credentialId", _credentialId },
                    { "signature", Convert.ToBase64String(_key.SignData(Encoding.UTF8.GetBytes(challenge ?? ""), HashAlgorithmName.SHA256)) }
                };
                if (isRegistrationFlow)
                {
                    answer["publicKey"] = Convert.ToBase64String(_key.ExportSubjectPublicKeyInfo());
                }

                return Serializer.ToJson(answer);
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _key?.Dispose();
                _key = null;
            }
        }
    }
}
