using Shared.Client.Logic.Components.ControlChannel.Types;

namespace Shared.Client.Logic.Components.ControlChannel.Interfaces
{
    /// <summary>
    /// The gateway asks to show the user a message.
    /// </summary>
    public delegate void DisplayMessageDelegate(RemedyDisplayMessage remedyDisplayMessage);
}
