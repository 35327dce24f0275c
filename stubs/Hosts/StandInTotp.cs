// Stand-in hosts (not the product's servers): the time-based one-time passwords (RFC 6238) that
// the stand-in controller hands out as seeds and checks.
using System;
using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;

namespace StandIn.Hosts
{
    /// <summary>
    /// Seeds are 20 random bytes in base32 (RFC 4648, no padding); a code is HMAC-SHA1 of the
    /// 30-second step since 1970, truncated to 6 digits. A code is taken for the step now or one
    /// step either side.
    /// </summary>
    internal static class StandInTotp
    {
        private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        public static string NewSecret()
        {
            var bytes = RandomNumberGenerator.GetBytes(20);
            var text = new StringBuilder();
            for (var bit = 0; bit < bytes.Length * 8; bit += 5)
            {
                var index = 0;
                for (var i = 0; i < 5; i++)
                {
                    var at = bit + i;
                    index = (index << 1) | (at < bytes.Length * 8 ? (bytes[at / 8] >> (7 - at % 8)) & 1 : 0);
                }

                text.Append(Alphabet[index]);
            }

            return text.ToString();
        }

        public static bool Matches(string secret, string code)
        {
            var step = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30;
            for (var offset = -1; offset <= 1; offset++)
            {
                if (code != null && code.Trim() == Code(secret, step + offset))
                {
                    return true;
                }
            }

            return false;
        }

        private static string Code(string secret, long step)
        {
            var key = new byte[secret.Length * 5 / 8];
            for (var bit = 0; bit < key.Length * 8; bit++)
            {
                var value = Alphabet.IndexOf(secret[bit / 5]);
                key[bit / 8] |= (byte)(((value >> (4 - bit % 5)) & 1) << (7 - bit % 8));
            }

            var counter = new byte[8];
            BinaryPrimitives.WriteInt64BigEndian(counter, step);
            var hash = HMACSHA1.HashData(key, counter);
            var offset = hash[hash.Length - 1] & 0x0F;
            var number = (BinaryPrimitives.ReadInt32BigEndian(hash.AsSpan(offset)) & 0x7FFFFFFF) % 1000000;
            return number.ToString("D6");
        }
    }
}
