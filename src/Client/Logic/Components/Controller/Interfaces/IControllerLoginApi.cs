using System;
using System.Collections.Generic;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.IdentityProviders;

namespace Shared.Client.Logic.Components.Controller.Interfaces
{
    /// <summary>
    /// The controller calls of the sign-in steps. Failures the user should see come as
    /// ErrorMessageException; SetNewController must run before the others, Login before the
    /// on-boarding and entitlement calls.
    /// </summary>
    public interface IControllerLoginApi
    {
        void CleanUp();

        /// <summary>
        /// newCertificate gets the controller's CA (PEM) when none was stored for its host, else
        /// null.
        /// </summary>
        void SetNewController(ControllerUrl controllerUrl, out string newCertificate);

        /// <summary>
        /// Fetches claims token, entitlement tokens and VPN certificate, or none of them. Throws
        /// OnBoardingOtpException when the controller wants a second factor enrolled, and
        /// HttpSeeOtherException for a redirect to an external sign-in page.
        /// </summary>
        void Login(LoginData loginData, AuthenticationDisplayMessages displayMessages);

        void RetrieveEntitlementToken(LoginData loginData);

        /// <summary>
        /// A cancel while the request runs keeps only the on-boarding cookie of the answer.
        /// </summary>
        void ValidateOnBoardingOtp(IOtpSeed seed, string otp, ref bool canceled);

        IOtpSeed InitializeOnBoardingOtpSeed();

        List<IdentityProvider> GetProviders();

        /// <summary>
        /// Null when the controller has no such provider.
        /// </summary>
        IdentityProvider FetchIdentityProviderById(Guid id);

        /// <summary>
        /// Null when the controller has no such provider.
        /// </summary>
        IdentityProvider FetchIdentityProviderByName(string name);

        void StoreClientCertificate();

        void RemoveClientCertificate();
    }
}
