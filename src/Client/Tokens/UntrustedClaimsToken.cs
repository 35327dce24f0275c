using System.Collections.Generic;
using Shared.Extensions;

namespace Shared.Client.Tokens
{
    /// <summary>
    /// The claims the device collected about itself. Nobody signs them, hence untrusted.
    /// </summary>
    public class UntrustedClaimsToken
    {
        public UntrustedClaimsToken(Dictionary<string, object> claims)
        {
            Claims = claims;
        }

        public Dictionary<string, object> Claims { get; }

        public override string ToString()
        {
            return $"Claims: {Claims.ToArrayString()}";
        }
    }
}
