using System;
using System.Buffers.Text;
using System.IO;
using System.IO.Compression;
using System.Text;
using Shared.Client.Tokens;
using Xunit;

namespace Shared.Tests.Configuration
{
    public class TokenParserTests
    {
        private const string ClaimsPayload =
            "{\"tokenId\":\"t-1\",\"distinguishedName\":\"CN=ann\",\"expires\":\"2030-01-01T00:00:00.000Z\"," +
            "\"plainClaims\":{\"firstName\":\"Ann\",\"lastName\":\"Lee\",\"username\":\"ann\"}}";

        /// <summary>
        /// JWT-shaped like the stand-in controller's tokens, but with the payload DEFLATE-compressed
        /// and the header saying zip "DEF", which the stand-in never does; the signature is not checked.
        /// </summary>
        private static string MakeDeflatedToken(string payload)
        {
            var header = "{\"alg\":\"RS256\",\"typ\":\"JWT\",\"zip\":\"DEF\"}";
            var payloadBytes = Encoding.UTF8.GetBytes(payload);
            var compressed = new MemoryStream();
            using (var stream = new DeflateStream(compressed, CompressionMode.Compress))
            {
                stream.Write(payloadBytes, 0, payloadBytes.Length);
            }

            payloadBytes = compressed.ToArray();

            return Base64Url.EncodeToString(Encoding.UTF8.GetBytes(header)) + "." + Base64Url.EncodeToString(payloadBytes) + "." +
                   Base64Url.EncodeToString(new byte[] { 1, 2, 3, 4 });
        }

        [Fact]
        public void DeflatedClaimsTokenGivesItsClaims()
        {
            var token = MakeDeflatedToken(ClaimsPayload);

            var claimsToken = TokenParser.ParseClaimsToken(token);

            Assert.Equal(token, claimsToken.Token);
            Assert.Equal("t-1", claimsToken.Info.TokenId);
            Assert.Equal("CN=ann", claimsToken.Info.DistinguishedName);
            Assert.Equal("Ann", claimsToken.Info.FirstName);
            Assert.Equal("Lee", claimsToken.Info.LastName);
            Assert.Equal("ann", claimsToken.Info.Username);
        }

        [Theory]
        [InlineData(null, typeof(ArgumentException))]
        [InlineData("only.two", typeof(ArgumentException))]
        [InlineData("e30.not*base64.sig", typeof(FormatException))]
        public void MalformedTokensThrowWhatCallersMap(string token, Type expected)
        {
            Assert.Throws(expected, () => TokenParser.ParseClaimsToken(token));
        }
    }
}
