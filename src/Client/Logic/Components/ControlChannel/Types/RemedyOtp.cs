/*
 * Defines the OTP remedy action and a variant that also carries an error message. Because the
 * variant derives from RemedyOtp, it fits wherever a RemedyOtp is expected, and its overridden
 * Type tells the two apart.
 */
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public class RemedyOtp : IRemedyControlChannelAction
    {
        public virtual ControlChannelType Type => ControlChannelType.Otp;
        public string Message { get; private set; }
        public RemedyProperties RemedyProperties { get; }
        public string ActionIdentifier { get; set; }
        /// <summary>
        /// Not set by the constructor, so it stays null until assigned after construction.
        /// </summary>
        public string EntitlementName { get; set; }

        public RemedyOtp(string message, RemedyProperties remedyProperties, string actionIdentifier)
        {
            ActionIdentifier = actionIdentifier;
            RemedyProperties = remedyProperties;
            Message = message;
        }

        public override string ToString()
        {
            return $"[RemedyOtp: Message '{Message}', RemedyProperties '{RemedyProperties}']";
        }
    }

    public class RemedyOtpWithError : RemedyOtp
    {
        public RemedyOtpWithError(string message, RemedyProperties remedyProperties, string actionIdentifier, string errorMessage) : base(message, remedyProperties, actionIdentifier)
        {
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Overrides the virtual Type, so reading Type through a RemedyOtp reference still yields
        /// OtpWithError for this class.
        /// </summary>
        public override ControlChannelType Type => ControlChannelType.OtpWithError;

        public override string ToString()
        {
            return $"[RemedyOtpWithErrorMessage {Message} {RemedyProperties} {ErrorMessage}]";
        }
    }
}
