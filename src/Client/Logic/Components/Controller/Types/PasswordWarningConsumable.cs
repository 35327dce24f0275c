/*
 * Password warning passed on as a consumable, with its message and expiry string.
 */
using Shared.Client.Logic.Components.UserAction.Interfaces;

namespace Shared.Client.Logic.Components.Controller.Types
{
    public class PasswordWarningConsumable : IConsumable
    {
        /// <summary>
        /// Takes message before expires, the reverse of the order in which they are assigned.
        /// </summary>
        public PasswordWarningConsumable(string message, string expires)
        {
            Expires = expires;
            Message = message;
        }

        public string Message { get; set; }

        public string Expires { get; set; }
    }
}
