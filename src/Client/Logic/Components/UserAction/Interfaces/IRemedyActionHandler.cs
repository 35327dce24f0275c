using System;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.IdentityProviders;

namespace Shared.Client.Logic.Components.UserAction.Interfaces
{
    /// <summary>
    /// Sends a remedy's answer (one-time password or password) to the controller for a new
    /// claims token.
    /// </summary>
    public interface IRemedyActionHandler
    {
        /// <summary>
        /// False when the controller gave no seed or could not be reached.
        /// </summary>
        bool InitializeOtpSeed(IdentityProvider identityProvider, Guid providerId, out IOtpSeed otpSeed);

        /// <summary>
        /// Throws ErrorMessageException or RadiusReinitializeException on failure.
        /// </summary>
        void ValidateOtp(IdentityProvider identityProvider, OtpRequestInformation info, ref bool canceled);

        bool ValidateEnterPassword(EnterPasswordInfo info, out ErrorMessage errorMessage);
    }
}
