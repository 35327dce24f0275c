using System;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Exceptions
{
    /// <summary>
    /// A failure with a message for the user. Reconnect tells whether trying again may help.
    /// </summary>
    public class ErrorMessageException : Exception
    {
        public ErrorMessageException(string message, bool reconnect = false) : base(message)
        {
            Reconnect = reconnect;
            UiError = new UiError(new ErrorMessage(message), null);
        }

        /// <summary>
        /// message is the client's own text and controllerMessage the controller's; isGlobal
        /// shows the client's text as the screen's error and the controller's beside the entered
        /// value, otherwise the other way round.
        /// </summary>
        public ErrorMessageException(string message, string controllerMessage, bool isGlobal) : base(message)
        {
            var own = new ErrorMessage(message);
            var controller = controllerMessage == null ? null : new ErrorMessage(controllerMessage);
            UiError = isGlobal ? new UiError(own, controller) : new UiError(controller, own);
        }

        public bool Reconnect { get; }

        public UiError UiError { get; }
    }
}
