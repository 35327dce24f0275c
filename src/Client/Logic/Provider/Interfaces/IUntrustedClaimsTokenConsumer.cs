using System;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Provider.Interfaces
{
    /// <summary>
    /// Hands out the device's current untrusted claims token and tells when it changes.
    /// </summary>
    public interface IUntrustedClaimsTokenConsumer
    {
        event Action<UntrustedClaimsToken> OnUntrustedClaimsTokenUpdated;

        /// <summary>
        /// Null until the device claims were collected.
        /// </summary>
        UntrustedClaimsToken UntrustedClaimsToken { get; }
    }
}
