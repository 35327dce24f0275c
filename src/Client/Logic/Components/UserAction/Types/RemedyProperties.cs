using System;

namespace Shared.Client.Logic.Components.UserAction.Types
{
    /// <summary>
    /// Which claim a remedy renews and which provider it uses; an empty id means no provider.
    /// </summary>
    public class RemedyProperties
    {
        public RemedyProperties(string claimSuffix, Guid providerId, string displayName)
        {
            ClaimSuffix = claimSuffix;
            ProviderId = providerId;
            DisplayName = displayName;
        }

        /// <summary>
        /// A provider id that is not a GUID counts as no provider.
        /// </summary>
        public RemedyProperties(string claimSuffix, string providerId, string displayName)
            : this(claimSuffix, Guid.TryParse(providerId, out var id) ? id : Guid.Empty, displayName)
        {
        }

        public string ClaimSuffix { get; }

        public Guid ProviderId { get; }

        public string DisplayName { get; }

        public override string ToString()
        {
            return $"[RemedyProperties: ClaimSuffix '{ClaimSuffix}', ProviderId '{ProviderId}', DisplayName '{DisplayName}']";
        }
    }
}
