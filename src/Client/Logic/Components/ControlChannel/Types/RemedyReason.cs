/*
 * Remedy action carrying a message, remedy properties and an action identifier, with Type fixed to
 * Reason. The receiver forwards it from OnReason to the remedy consumer unchanged.
 */
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public class RemedyReason : IRemedyControlChannelAction
    {
        public string Message { get; set; }
        /// <summary>
        /// Unlike in the password and OTP remedies, RemedyProperties here has a public setter and
        /// can be replaced after construction.
        /// </summary>
        public RemedyProperties RemedyProperties { get; set; }
        public string ActionIdentifier { get; set; }

        public RemedyReason(string message, RemedyProperties remedyProperties, string actionIdentifier)
        {
            Message = message;
            ActionIdentifier = actionIdentifier;
            RemedyProperties = remedyProperties;
        }

        public ControlChannelType Type => ControlChannelType.Reason;

        public override string ToString()
        {
            return $"[RemedyReason: Message '{Message}', RemedyProperties '{RemedyProperties}']";
        }
    }
}
