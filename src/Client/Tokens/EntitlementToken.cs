namespace Shared.Client.Tokens
{
    /// <summary>
    /// A site's entitlement token: the raw text sent to the site's gateways, its id and what the
    /// client read from it and from the site's entry. The client cannot check its signature.
    /// </summary>
    public class EntitlementToken
    {
        public EntitlementToken(string raw, string tokenId, SiteInfo siteInfo, EntitlementInfo entitlementInfo)
        {
            Raw = raw;
            TokenId = tokenId;
            SiteInfo = siteInfo;
            EntitlementInfo = entitlementInfo;
        }

        public string Raw { get; }

        public string TokenId { get; }

        public SiteInfo SiteInfo { get; }

        public EntitlementInfo EntitlementInfo { get; }
    }
}
