using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Client.Logic.IdentityProviders;

namespace Shared.Extensions
{
    /// <summary>
    /// Lookups over identity providers by what a user may type.
    /// </summary>
    public static class ClientExtensions
    {
        /// <summary>
        /// The first provider whose name, or else display name, equals the given one ignoring
        /// case; null when none does.
        /// </summary>
        public static IdentityProvider GetProviderFromAnyName(this List<IdentityProvider> providers, string name)
        {
            return providers.FirstOrDefault(provider => string.Equals(provider.Name, name, StringComparison.OrdinalIgnoreCase)) ??
                   providers.FirstOrDefault(provider => string.Equals(provider.DisplayName, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
