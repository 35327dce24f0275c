namespace Shared.Client.Logic.Components.UserAction.Types
{
    /// <summary>
    /// How a consumable is shown: fullscreen, and for which app or site name.
    /// </summary>
    public class ConsumableProperties
    {
        public bool ShowFullscreen { get; set; }

        public string DisplayName { get; set; }
    }
}
