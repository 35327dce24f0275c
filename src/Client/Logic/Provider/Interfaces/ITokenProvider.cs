using System;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Provider.Interfaces
{
    /// <summary>
    /// The one store of the signed-in session's tokens. Setting a token raises its event and,
    /// when the token is not null, makes its validity Valid again.
    /// </summary>
    public interface ITokenProvider
    {
        event Action<ClaimsToken> OnClaimsTokenUpdated;

        event Action<AuthorizationData> OnEntitlementTokensUpdated;

        ClaimsToken ClaimsToken { get; set; }

        AuthorizationData AuthorizationData { get; set; }

        TokenValidity ClaimsTokenValidity { get; set; }

        TokenValidity EntitlementTokensValidity { get; set; }

        /// <summary>
        /// The entitlement token of the named site, or null.
        /// </summary>
        EntitlementToken GetEntitlementToken(string siteName);

        /// <summary>
        /// Seconds left before the token is revoked, as last announced through UpdateTokenId; 0
        /// when nothing was announced or the time has passed.
        /// </summary>
        int GetRevocationTime(string tokenId);

        /// <summary>
        /// A gateway announced that the token ends in timeLeft seconds (renewal, revocation or a
        /// removed session). The token's validity becomes Expiring, or Expired when no time is
        /// left; an unknown id changes nothing.
        /// </summary>
        void UpdateTokenId(string tokenId, int timeLeft);

        /// <summary>
        /// Drops every token and announcement and makes both validities Valid.
        /// </summary>
        void CleanUp();
    }
}
