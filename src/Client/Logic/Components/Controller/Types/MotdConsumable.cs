/*
 * Message of the day passed on as a consumable, with a flag for full-screen display.
 */
using Shared.Client.Logic.Components.UserAction.Interfaces;

namespace Shared.Client.Logic.Components.Controller.Types
{
    public class MotdConsumable : IConsumable
    {
        public MotdConsumable(string message) => Message = message;

        /// <summary>
        /// Sets ShowFullscreen after the constructor runs; instances made with the constructor
        /// alone keep false.
        /// </summary>
        public static MotdConsumable GetFullScreen(string message) => new MotdConsumable(message) {ShowFullscreen = true};

        public string Message { get; set; }

        public bool ShowFullscreen { get; set; }
    }
}
