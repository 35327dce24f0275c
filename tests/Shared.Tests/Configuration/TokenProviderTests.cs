using System.Collections.Generic;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Provider;
using Shared.Client.Tokens;
using Xunit;

namespace Shared.Tests.Configuration
{
    public class TokenProviderTests
    {
        private static ClaimsToken Claims(string id) => new ClaimsToken("raw-" + id, new ClaimsTokenInfo(id, "CN=ann", null, null, "ann"));

        private static AuthorizationData Authorization(string tokenId) => new AuthorizationData(
            new List<EntitlementToken> { new EntitlementToken("raw", tokenId, new SiteInfo("s1", "Site 1", null, 1, null, null, false, new List<GatewayInfo>()), new EntitlementInfo(null, null)) },
            new List<RingfenceRuleContract>(), true, null, null);

        [Fact]
        public void SettingATokenRaisesItsEventAndMakesItValidAgain()
        {
            var provider = new TokenProvider();
            ClaimsToken seen = null;
            AuthorizationData seenData = null;
            provider.OnClaimsTokenUpdated += token => seen = token;
            provider.OnEntitlementTokensUpdated += data => seenData = data;
            provider.ClaimsTokenValidity = TokenValidity.Expired;
            provider.EntitlementTokensValidity = TokenValidity.Expiring;

            var claims = Claims("c-1");
            var authorization = Authorization("e-1");
            provider.ClaimsToken = claims;
            provider.AuthorizationData = authorization;

            Assert.Same(claims, seen);
            Assert.Same(authorization, seenData);
            Assert.Equal(TokenValidity.Valid, provider.ClaimsTokenValidity);
            Assert.Equal(TokenValidity.Valid, provider.EntitlementTokensValidity);
            Assert.Same(authorization.Tokens[0], provider.GetEntitlementToken("Site 1"));
            Assert.Null(provider.GetEntitlementToken("Site 2"));
        }

        [Fact]
        public void AnnouncedTokenEndsMarkTheMatchingTokenOnly()
        {
            var provider = new TokenProvider { ClaimsToken = Claims("c-1"), AuthorizationData = Authorization("e-1") };

            provider.UpdateTokenId("unknown", 0);
            Assert.Equal(TokenValidity.Valid, provider.ClaimsTokenValidity);
            Assert.Equal(TokenValidity.Valid, provider.EntitlementTokensValidity);

            provider.UpdateTokenId("c-1", 120);
            Assert.Equal(TokenValidity.Expiring, provider.ClaimsTokenValidity);
            Assert.InRange(provider.GetRevocationTime("c-1"), 118, 120);
            Assert.Equal(TokenValidity.Valid, provider.EntitlementTokensValidity);

            provider.UpdateTokenId("e-1", 0);
            Assert.Equal(TokenValidity.Expired, provider.EntitlementTokensValidity);
            Assert.Equal(0, provider.GetRevocationTime("e-1"));

            provider.CleanUp();
            Assert.Null(provider.ClaimsToken);
            Assert.Null(provider.AuthorizationData);
            Assert.Equal(TokenValidity.Valid, provider.ClaimsTokenValidity);
            Assert.Equal(0, provider.GetRevocationTime("c-1"));
        }
    }
}
