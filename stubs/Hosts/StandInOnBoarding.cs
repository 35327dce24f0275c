// Stand-in hosts (not the product's servers): the stand-in controller's on-boarding of a device
// with a second factor.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Debug;
using Shared.Utility.Json;

namespace StandIn.Hosts
{
    /// <summary>
    /// A device on-boards once per user: its seed is made per request and kept per device until
    /// the next one. "otp" takes the time-based code of the seed, "push" is accepted after two
    /// seconds, "fido2" always registers and takes the answer whose signature of the challenge
    /// verifies with the public key it brings. The cookie handed out is a token of this authority
    /// naming device and user; no cookie is ever revoked.
    /// </summary>
    internal class StandInOnBoarding
    {
        private static readonly TimeSpan PushDelay = TimeSpan.FromSeconds(2);

        private readonly StandInAuthority _authority;
        private readonly StandInOptions _options;
        private readonly ConcurrentDictionary<string, OtpInitializationResponseContract> _seeds =
            new ConcurrentDictionary<string, OtpInitializationResponseContract>();

        public StandInOnBoarding(StandInAuthority authority, StandInOptions options)
        {
            _authority = authority;
            _options = options;
        }

        /// <summary>
        /// Whether on-boarding is on and the login brings no cookie given to its device and user.
        /// </summary>
        public bool IsRequired(LoginContract login)
        {
            var cookie = _authority.ReadToken<Dictionary<string, string>>(login.OnBoardingCookie);
            return _options.OnBoarding != null &&
                   (cookie == null || cookie.GetValueOrDefault("deviceId") != login.DeviceId || cookie.GetValueOrDefault("username") != login.Username);
        }

        public OtpInitializationResponseContract NewSeed(LoginContract login)
        {
            var seed = new OtpInitializationResponseContract();
            switch (_options.OnBoarding)
            {
                case "push":
                    seed.Type = "Push";
                    seed.Timeout = 30;
                    break;
                case "fido2":
                    seed.Type = "Fido2";
                    seed.Challenge = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
                    seed.IsRegistrationFlow = true;
                    break;
                default:
                    seed.Type = "Secret";
                    seed.Secret = StandInTotp.NewSecret();
                    seed.OtpAuthUrl = $"otpauth://totp/StandIn:{Uri.EscapeDataString(login.Username ?? "")}?secret={seed.Secret}&issuer=StandIn";
                    Log.Info($"[Controller] on-boarding seed of device {login.DeviceId}: {seed.Secret}");
                    break;
            }

            _seeds[login.DeviceId ?? ""] = seed;
            return seed;
        }

        /// <summary>
        /// The cookie for the login's device and user when its one-time password answers the
        /// device's seed; null otherwise.
        /// </summary>
        public string Complete(LoginContract login)
        {
            if (!_seeds.TryGetValue(login.DeviceId ?? "", out var seed) || !Answers(seed, login.Otp?.Otp))
            {
                return null;
            }

            _seeds.TryRemove(login.DeviceId ?? "", out _);
            return _authority.CreateToken(new Dictionary<string, string> { { "deviceId", login.DeviceId }, { "username", login.Username } });
        }

        private static bool Answers(OtpInitializationResponseContract seed, string otp)
        {
            switch (seed.Type)
            {
                case "Push":
                    Thread.Sleep(PushDelay);
                    return true;
                case "Fido2":
                    try
                    {
                        var answer = Serializer.ToObject<Dictionary<string, string>>(otp);
                        using (var key = ECDsa.Create())
                        {
                            key.ImportSubjectPublicKeyInfo(Convert.FromBase64String(answer["publicKey"]), out _);
                            return key.VerifyData(Encoding.UTF8.GetBytes(seed.Challenge), Convert.FromBase64String(answer["signature"]), HashAlgorithmName.SHA256);
                        }
                    }
                    catch (Exception e) when (e is FormatException || e is KeyNotFoundException || e is CryptographicException || e is ArgumentNullException)
                    {
                        return false;
                    }
                default:
                    return StandInTotp.Matches(seed.Secret, otp);
            }
        }
    }
}
