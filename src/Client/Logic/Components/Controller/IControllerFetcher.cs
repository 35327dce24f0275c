using System;
using System.Collections.Generic;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Components.Controller
{
    /// <summary>
    /// The controller's REST calls for one API version over one connection. HTTP failures come
    /// as HttpException subclasses, connection failures as IOException; a 406 always comes as
    /// ControllerApiVersionIncompatibleException.
    /// </summary>
    public interface IControllerFetcher : IDisposable
    {
        IOtpSeed InitializeOtpSeed(ClaimsToken claimsToken, Guid providerId, string password);

        /// <summary>
        /// onBoardingCookie is the value AuthenticationResponse carries back from an earlier
        /// sign-in.
        /// </summary>
        AuthenticationResponse GetClaimsToken(IdentityProvider provider, DeviceInfo deviceInfo, ClaimsToken claimsToken, string onBoardingCookie);

        ClaimsToken RefreshClaimsToken(ClaimsToken claimsToken);

        /// <summary>
        /// The untrusted claims token is optional; when omitted, only the claims token is passed.
        /// </summary>
        AuthorizationData Authorize(ClaimsToken claimsToken, UntrustedClaimsToken untrustedClaimsToken = null);

        IOtpSeed InitializeOnBoardingOtpSeed(IdentityProvider provider, DeviceInfo deviceInfo);

        AuthenticationResponse OnBoardWithOtp(IdentityProvider provider, DeviceInfo deviceInfo, string otp, string onBoardingRadiusState, int extraTimeout);

        ClaimsToken GetOtpAuthenticationClaimsToken(ClaimsToken claimsToken, OtpRequestInformation info);

        ClaimsToken GetEnterPasswordClaimsToken(ClaimsToken claimsToken, EnterPasswordInfo info);

        string SignVpnCertificate(ClaimsToken claimsToken, string publicKey);

        /// <summary>
        /// Needs no claims token, unlike GetNextCaCertificate.
        /// </summary>
        string GetCaCertificate();

        string GetNextCaCertificate(ClaimsToken claimsToken);

        /// <summary>
        /// Lists the providers the controller offers; no claims token is needed for it.
        /// </summary>
        List<IdentityProvider> GetProviderNames();

        IdentityProvider GetProviderByName(string name);

        IdentityProvider GetProviderById(Guid id);

        /// <summary>
        /// scriptsToDownload are the script names the device script handler found out of date.
        /// </summary>
        List<DeviceScriptFileContract> DownloadScripts(ClaimsToken claimsToken, IEnumerable<string> scriptsToDownload);
    }
}
