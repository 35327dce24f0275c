using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Base.Types;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Tokens;
using Shared.Debug;

namespace Shared.Client.Logic.Provider
{
    /// <summary>
    /// Keeps the session's tokens in memory. Events run on the setter's thread after the lock is
    /// released. Tokens do not age by themselves: their validity changes only when it is set or
    /// announced through UpdateTokenId.
    /// </summary>
    public class TokenProvider : ITokenProvider
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, Time> _revocationTimes = new Dictionary<string, Time>();
        private ClaimsToken _claimsToken;
        private AuthorizationData _authorizationData;
        private TokenValidity _claimsTokenValidity;
        private TokenValidity _entitlementTokensValidity;

        public event Action<ClaimsToken> OnClaimsTokenUpdated;
        public event Action<AuthorizationData> OnEntitlementTokensUpdated;

        public ClaimsToken ClaimsToken
        {
            get
            {
                lock (_lock)
                {
                    return _claimsToken;
                }
            }
            set
            {
                lock (_lock)
                {
                    _claimsToken = value;
                    // Setting null leaves the validity as it was; only a new token resets it to
                    // Valid.
                    if (value != null)
                    {
                        _claimsTokenValidity = TokenValidity.Valid;
                    }
                }

                // Raised outside the lock so a handler can read the provider again without
                // blocking; it also fires when null is set.
                OnClaimsTokenUpdated?.Invoke(value);
            }
        }

        public AuthorizationData AuthorizationData
        {
            get
            {
                lock (_lock)
                {
                    return _authorizationData;
                }
            }
            set
            {
                lock (_lock)
                {
                    _authorizationData = value;
                    if (value != null)
                    {
                        _entitlementTokensValidity = TokenValidity.Valid;
                    }
                }

                OnEntitlementTokensUpdated?.Invoke(value);
            }
        }

        public TokenValidity ClaimsTokenValidity
        {
            get
            {
                lock (_lock)
                {
                    return _claimsTokenValidity;
                }
            }
            set
            {
                lock (_lock)
                {
                    _claimsTokenValidity = value;
                }
            }
        }

        public TokenValidity EntitlementTokensValidity
        {
            get
            {
                lock (_lock)
                {
                    return _entitlementTokensValidity;
                }
            }
            set
            {
                lock (_lock)
                {
                    _entitlementTokensValidity = value;
                }
            }
        }

        public EntitlementToken GetEntitlementToken(string siteName)
        {
            lock (_lock)
            {
                // The first token whose site name matches, or null when there is no authorization
                // data or no such site.
                return _authorizationData?.Tokens.Find(token => token.SiteInfo.Name == siteName);
            }
        }

        public int GetRevocationTime(string tokenId)
        {
            lock (_lock)
            {
                if (tokenId == null || !_revocationTimes.TryGetValue(tokenId, out var revocationTime))
                {
                    return 0;
                }

                // Example: a token revoked at 100 s since start and read at 130 s gives 0, not
                // -30; the entry stays in the map until CleanUp.
                return (int)Math.Max(0, (revocationTime - Time.GetTimeInSecondsSinceStart()).Seconds);
            }
        }

        public void UpdateTokenId(string tokenId, int timeLeft)
        {
            // A time left of 0 or less marks the token as already expired.
            var validity = timeLeft > 0 ? TokenValidity.Expiring : TokenValidity.Expired;
            lock (_lock)
            {
                // The claims token is checked first, so an id that also names an entitlement token
                // changes only the claims validity.
                if (tokenId != null && tokenId == _claimsToken?.Info.TokenId)
                {
                    _claimsTokenValidity = validity;
                }
                else if (tokenId != null && _authorizationData != null && _authorizationData.Tokens.Any(token => token.TokenId == tokenId))
                {
                    _entitlementTokensValidity = validity;
                }
                else
                {
                    Log.Info($"Token [{tokenId}] is not a current token; the announcement is ignored.");
                    return;
                }

                // Only current tokens get a revocation time; a repeated announcement for the same
                // id replaces the earlier time.
                _revocationTimes[tokenId] = Time.GetTimeInSecondsSinceStart() + (TimePassed)timeLeft;
            }

            Log.Info($"Token [{tokenId}] ends in {timeLeft} s; marked {validity}.");
        }

        public void CleanUp()
        {
            lock (_lock)
            {
                _revocationTimes.Clear();
                // Validities are reset before the setters run, so subscribers told of the null
                // tokens already see Valid.
                _claimsTokenValidity = TokenValidity.Valid;
                _entitlementTokensValidity = TokenValidity.Valid;
            }

            // Through the setters so both update events fire with null; a null value leaves the
            // validities just reset untouched.
            ClaimsToken = null;
            AuthorizationData = null;
        }
    }
}
