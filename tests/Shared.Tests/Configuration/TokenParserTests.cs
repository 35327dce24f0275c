using System;
using System.Buffers.Text;
using System.IO;
using System.IO.Compression;
using System.Text;
using Shared.Client.Logic.Components.Controller.Contracts;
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
        /// Made like the stand-in controller's tokens: base64url header and payload, payload
        /// DEFLATE-compressed when the header says zip "DEF", and a signature nobody here checks.
        /// </summary>
        private static string MakeToken(string payload, bool deflate)
        {
            var header = deflate ? "{\"alg\":\"RS256\",\"typ\":\"JWT\",\"zip\":\"DEF\"}" : "{\"alg\":\"RS256\",\"typ\":\"JWT\"}";
            var payloadBytes = Encoding.UTF8.GetBytes(payload);
            if (deflate)
            {
                var compressed = new MemoryStream();
                using (var stream = new DeflateStream(compressed, CompressionMode.Compress))
                {
                    stream.Write(payloadBytes, 0, payloadBytes.Length);
                }

                payloadBytes = compressed.ToArray();
            }

            return Base64Url.EncodeToString(Encoding.UTF8.GetBytes(header)) + "." + Base64Url.EncodeToString(payloadBytes) + "." +
                   Base64Url.EncodeToString(new byte[] { 1, 2, 3, 4 });
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ClaimsTokenPlainAndDeflatedGivesItsClaims(bool deflate)
        {
            var token = MakeToken(ClaimsPayload, deflate);

            var claimsToken = TokenParser.ParseClaimsToken(token);

            Assert.Equal(token, claimsToken.Token);
            Assert.Equal("t-1", claimsToken.Info.TokenId);
            Assert.Equal("CN=ann", claimsToken.Info.DistinguishedName);
            Assert.Equal("Ann", claimsToken.Info.FirstName);
            Assert.Equal("Lee", claimsToken.Info.LastName);
            Assert.Equal("ann", claimsToken.Info.Username);
        }

        [Fact]
        public void AuthorizationResponseGivesOneEntitlementTokenPerSite()
        {
            var entitlementToken = MakeToken("{\"tokenId\":\"e-1\",\"allocatedIp\":{\"v4\":\"10.0.0.5\",\"v6\":null}}", true);
            var response = Shared.Utility.Json.Serializer.ToObject<AuthorizationResponseContract>(
                "{\"sites\":[{\"id\":\"s1\",\"name\":\"Site 1\",\"apiVersion\":2,\"vpnProtocol\":\"tls\"," +
                "\"gateways\":[{\"name\":\"gw1\",\"vpndUrl\":\"127.0.0.1:444\",\"controlChannelUrl\":\"https://127.0.0.1:444/\",\"weight\":100}]," +
                "\"routing\":{\"routes\":[\"10.0.0.0/8\"],\"entitlementBasedRouting\":false}," +
                "\"entitlementToken\":\"" + entitlementToken + "\"}],\"tamperProofing\":false,\"messageOfTheDay\":\"hi\"}");

            var data = TokenParser.ParseAuthorizationData(response);

            var token = Assert.Single(data.Tokens);
            Assert.Equal(entitlementToken, token.Raw);
            Assert.Equal("e-1", token.TokenId);
            Assert.Equal("10.0.0.5", token.EntitlementInfo.AllocatedIpv4);
            Assert.Equal("Site 1", token.SiteInfo.Name);
            Assert.Equal(2, token.SiteInfo.ApiVersion);
            var gateway = Assert.Single(token.SiteInfo.Gateways);
            Assert.Equal("tls", gateway.VpnProtocol.ToString().ToLower());
            Assert.Equal(new Uri("https://127.0.0.1:444/"), gateway.ControlChannelUrl);
            Assert.False(data.TamperProofing);
            Assert.Equal("hi", data.MessageOfTheDay);
            Assert.Empty(data.RingfenceRules);
        }

        [Theory]
        [InlineData(null, typeof(ArgumentException))]
        [InlineData("only.two", typeof(ArgumentException))]
        [InlineData("e30.not*base64.sig", typeof(FormatException))]
        public void MalformedTokensThrowWhatCallersMap(string token, Type expected)
        {
            Assert.Throws(expected, () => TokenParser.ParseClaimsToken(token));
        }

        [Fact]
        public void UntrustedClaimsTokenIsJwtShapedAndCarriesTheClaims()
        {
            var text = TokenParser.CreateUntrustedClaimsToken(new UntrustedClaimsToken(new System.Collections.Generic.Dictionary<string, object> { ["os"] = "linux" }));

            var parts = text.Split('.');
            Assert.Equal(3, parts.Length);
            Assert.Equal("{\"os\":\"linux\"}", Encoding.UTF8.GetString(Base64Url.DecodeFromChars(parts[1])));
        }
    }
}
