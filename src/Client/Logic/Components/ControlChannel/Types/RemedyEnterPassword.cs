/*
 * Remedy action carrying a message, remedy properties and an action identifier. The receiver takes
 * it from the OnEnterPassword event and forwards it to the remedy consumer unchanged.
 */
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public class RemedyEnterPassword : IRemedyControlChannelAction
    {
        public string Message { get; set; }
        public RemedyProperties RemedyProperties { get; }
        public string ActionIdentifier { get; set; }

        public RemedyEnterPassword(string message, RemedyProperties remedyProperties, string actionIdentifier)
        {
            Message = message;
            RemedyProperties = remedyProperties;
            ActionIdentifier = actionIdentifier;
        }

        /// <summary>
        /// Type reports RenewPassword rather than a value named after the class, so code that
        /// switches on Type must match RenewPassword.
        /// </summary>
        public ControlChannelType Type => ControlChannelType.RenewPassword;

        public override string ToString()
        {
            return $"[RemedyEnterPassword: Message '{Message}', RemedyProperties '{RemedyProperties}']";
        }
    }
}
