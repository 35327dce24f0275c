namespace Shared.Client.Resources
{
    /// <summary>
    /// The user-facing messages, by the names the code uses; texts come from Strings.json.
    /// </summary>
    public static class DisplayMessages
    {
        /// <summary>
        /// The property's own name is the lookup key, so renaming a property needs the matching key
        /// in Strings.json. Each read localizes anew and nothing is cached here.
        /// </summary>
        public static string AdditionalAuthenticationFailed => I18NHelper.Localize(nameof(AdditionalAuthenticationFailed));
        public static string ApiIncompatibleError => I18NHelper.Localize(nameof(ApiIncompatibleError));
        public static string AutoLoginControllerUrlStatusMessage => I18NHelper.Localize(nameof(AutoLoginControllerUrlStatusMessage));
        public static string AutoLoginIdpStatusMessage => I18NHelper.Localize(nameof(AutoLoginIdpStatusMessage));
        public static string CertificateFailed => I18NHelper.Localize(nameof(CertificateFailed));
        public static string ControllerConnectionError => I18NHelper.Localize(nameof(ControllerConnectionError));
        public static string CouldNotEstablishConnection => I18NHelper.Localize(nameof(CouldNotEstablishConnection));
        public static string InternalError => I18NHelper.Localize(nameof(InternalError));
        public static string InvalidCertificateError => I18NHelper.Localize(nameof(InvalidCertificateError));
        public static string InvalidControllerUrl => I18NHelper.Localize(nameof(InvalidControllerUrl));
        public static string InvalidDisplayName => I18NHelper.Localize(nameof(InvalidDisplayName));
        public static string InvalidIdentityProvider => I18NHelper.Localize(nameof(InvalidIdentityProvider));
        public static string InvalidOtp => I18NHelper.Localize(nameof(InvalidOtp));
        public static string InvalidPassword => I18NHelper.Localize(nameof(InvalidPassword));
        public static string LicenseError => I18NHelper.Localize(nameof(LicenseError));
        public static string LoginFailed => I18NHelper.Localize(nameof(LoginFailed));
        public static string MissingIpV6Brackets => I18NHelper.Localize(nameof(MissingIpV6Brackets));
        public static string NoEntitlementToken => I18NHelper.Localize(nameof(NoEntitlementToken));
        public static string NotAController => I18NHelper.Localize(nameof(NotAController));
        public static string OnBoardingFailedError => I18NHelper.Localize(nameof(OnBoardingFailedError));
        public static string OnBoardingRequired => I18NHelper.Localize(nameof(OnBoardingRequired));
        public static string PleaseContactYourAdministrator => I18NHelper.Localize(nameof(PleaseContactYourAdministrator));
        public static string ProcessFailedToStart => I18NHelper.Localize(nameof(ProcessFailedToStart));
        public static string SamlFailed => I18NHelper.Localize(nameof(SamlFailed));

        /// <summary>
        /// The message named by a logout reason, or null for an unknown reason.
        /// </summary>
        public static string ParseReason(string reason)
        {
            // The reason string is used unchanged as the key, so it has to match a key in
            // Strings.json exactly.
            return I18NHelper.TryLocalize(reason);
        }
    }
}
