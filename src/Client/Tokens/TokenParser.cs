using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Shared.Client.App.Connection;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Utility.Json;

namespace Shared.Client.Tokens
{
    /// <summary>
    /// Reads the controller's JWT-shaped tokens (base64url header, base64url payload, signature)
    /// and writes the untrusted claims token in the same shape. No key is at hand, so signatures
    /// are neither checked nor made. A token that is not of this shape throws ArgumentException
    /// (also for null); a part that is not base64url or JSON throws FormatException.
    /// </summary>
    public static class TokenParser
    {
        /// <summary>
        /// "none" as the algorithm, since this token is sent without a signature.
        /// </summary>
        private const string UntrustedHeader = "{\"alg\":\"none\",\"typ\":\"JWT\"}";

        public static ClaimsToken ParseClaimsToken(string token)
        {
            var payload = ParsePayload<ClaimsTokenContract>(token);
            // A payload without plain claims gives null names instead of failing.
            var plainClaims = payload.PlainClaims ?? new Dictionary<string, object>();
            return new ClaimsToken(token, new ClaimsTokenInfo(
                payload.TokenId,
                payload.DistinguishedName,
                PlainClaim(plainClaims, "firstName"),
                PlainClaim(plainClaims, "lastName"),
                PlainClaim(plainClaims, "username")));
        }

        /// <summary>
        /// One entitlement token per site, in the order of the response; a response without
        /// sites gives an empty list.
        /// </summary>
        public static AuthorizationData ParseAuthorizationData(AuthorizationResponseContract response)
        {
            var sites = response.Sites ?? new List<SiteInfoContract>();
            // Each site's entitlement token is parsed here and again for its UI info, so one
            // malformed token fails the whole response.
            var tokens = sites.Select(ParseEntitlementToken).ToList();
            return new AuthorizationData(
                tokens,
                response.RingfenceRules ?? new List<RingfenceRuleContract>(),
                response.TamperProofing,
                response.ClientUpdateUrl,
                response.MessageOfTheDay,
                sites.Select(ParseUiInfo).ToList());
        }

        /// <summary>
        /// The claims as the payload, under a header that names no algorithm and an empty
        /// signature.
        /// </summary>
        public static string CreateUntrustedClaimsToken(UntrustedClaimsToken untrustedClaimsToken)
        {
            var payload = Serializer.ToJson(untrustedClaimsToken.Claims);
            // The trailing '.' leaves an empty signature, so the token still has the three parts
            // ParsePayload demands.
            return $"{Base64Url.EncodeToString(Encoding.UTF8.GetBytes(UntrustedHeader))}.{Base64Url.EncodeToString(Encoding.UTF8.GetBytes(payload))}.";
        }

        private static EntitlementToken ParseEntitlementToken(SiteInfoContract site)
        {
            var payload = ParsePayload<EntitlementTokenContract>(site.EntitlementToken);
            // Case is ignored, so "ipsec" and "IPSEC" both parse. A null or unknown protocol
            // throws, and every gateway of the site gets this one protocol.
            var vpnProtocol = Enum.Parse<VpnProtocol>(site.VpnProtocol, true);
            var gateways = (site.Gateways ?? new List<GatewayContract>())
                .Select(gateway => new GatewayInfo(
                    gateway.Name,
                    gateway.VpndUrl,
                    vpnProtocol,
                    gateway.Weight,
                    gateway.ControlChannelUrl == null ? null : new Uri(gateway.ControlChannelUrl)))
                .ToList();
            var siteInfo = new SiteInfo(
                site.SiteId,
                site.SiteName,
                site.SpaKey,
                site.ApiVersion,
                site.Routing?.Routes,
                site.Routing?.ExcludedRoutes,
                site.Routing?.EntitlementBasedRouting ?? false,
                gateways);
            var entitlementInfo = new EntitlementInfo(payload.AllocatedIp?.V4, payload.AllocatedIp?.V6);
            return new EntitlementToken(site.EntitlementToken, payload.TokenId, siteInfo, entitlementInfo);
        }

        private static LiveEntitlementsInfo ParseUiInfo(SiteInfoContract site)
        {
            var entitlements = ParsePayload<EntitlementTokenContract>(site.EntitlementToken).Entitlements ?? new List<EntitlementContract>();
            return new LiveEntitlementsInfo
            {
                SiteName = site.SiteName,
                Entitlements = entitlements.Select(entitlement => new LiveEntitlementEntryContract
                {
                    DisplayName = entitlement.DisplayName,
                    Actions = entitlement.Actions,
                    Conditions = entitlement.Conditions,
                    AppShortcut = entitlement.AppShortcut
                }).ToList()
            };
        }

        private static T ParsePayload<T>(string token)
        {
            // Exactly three dot-separated parts are accepted, the last possibly empty; "a.b" and
            // "a.b.c.d" are rejected.
            var parts = token?.Split('.');
            if (parts == null || parts.Length != 3)
            {
                throw new ArgumentException("The token does not have the three parts of a JWT.");
            }

            // The header is read only for its compression flag.
            var header = Serializer.ToObject<JwtHeaderContract>(Encoding.UTF8.GetString(Base64Url.DecodeFromChars(parts[0])));
            var payload = Base64Url.DecodeFromChars(parts[1]);
            if (header?.Zip == Zip.DEF)
            {
                // DeflateStream reads raw DEFLATE with no zlib header or checksum.
                payload = Inflate(payload);
            }

            var contract = Serializer.ToObject<T>(Encoding.UTF8.GetString(payload));
            // A payload that is the JSON literal null deserializes to null and is rejected here.
            if (contract == null)
            {
                throw new ArgumentException("The token has an empty payload.");
            }

            return contract;
        }

        private static byte[] Inflate(byte[] compressed)
        {
            using (var input = new DeflateStream(new MemoryStream(compressed), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                try
                {
                    input.CopyTo(output);
                }
                catch (InvalidDataException e)
                {
                    // Rethrown as FormatException so a corrupt payload fails like any other
                    // undecodable part.
                    throw new FormatException("The token payload is not DEFLATE data.", e);
                }

                return output.ToArray();
            }
        }

        private static string PlainClaim(Dictionary<string, object> plainClaims, string name)
        {
            // A missing claim and a claim set to null both give null; non-string values give their
            // ToString text.
            return plainClaims.TryGetValue(name, out var value) ? value?.ToString() : null;
        }
    }
}
