using System.Collections.Generic;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Url;

namespace Shared.Client.Logic.Components.Login
{
    /// <summary>
    /// What the sign-in steps collect for one sign-in: controller, CA waiting for trust, provider,
    /// on-boarding seed and the items to show once signed in. The device stays for the session.
    /// </summary>
    public class LoginData
    {
        public LoginData(DeviceInfo deviceInfo)
        {
            DeviceInfo = deviceInfo;
        }

        public DeviceInfo DeviceInfo { get; }

        public ControllerUrl ControllerUrl { get; set; }

        /// <summary>
        /// The controller's CA (PEM) waiting for the user to trust it.
        /// </summary>
        public string NewCertificate { get; set; }

        public IdentityProvider IdentityProvider { get; set; }

        /// <summary>
        /// The provider a login profile (URL config) names, to be chosen without asking.
        /// </summary>
        public string IdentityProviderName { get; set; }

        public IOtpSeed OnBoardingOtpSeed { get; set; }

        /// <summary>
        /// Null until the first item is added.
        /// </summary>
        public List<IConsumable> Consumables { get; set; }

        public void FromUrlConfig(UrlConfig urlConfig)
        {
            IdentityProviderName = urlConfig.IdentityProviderName;
        }

        /// <summary>
        /// Forgets everything but the device.
        /// </summary>
        public void Clear()
        {
            ControllerUrl = null;
            NewCertificate = null;
            IdentityProvider = null;
            IdentityProviderName = null;
            OnBoardingOtpSeed = null;
            Consumables = null;
        }
    }
}
