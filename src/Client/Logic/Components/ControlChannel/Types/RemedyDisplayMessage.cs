/*
 * Remedy action holding message text and an action identifier, with Type fixed to DisplayMessage.
 */
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.UserAction.Interfaces;

namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public class RemedyDisplayMessage : IRemedyControlChannelAction
    {
        public RemedyDisplayMessage(string message, string actionIdentifier)
        {
            ActionIdentifier = actionIdentifier;
            Message = message;
        }

        public string Message { get; set; }
        public string ActionIdentifier { get; set; }
        public ControlChannelType Type => ControlChannelType.DisplayMessage;

        /// <summary>
        /// The receiver logs this string when the remedy arrives; it includes Message but not
        /// ActionIdentifier.
        /// </summary>
        public override string ToString()
        {
            return $"[RemedyDisplayMessage: Message '{Message}']";
        }
    }
}
