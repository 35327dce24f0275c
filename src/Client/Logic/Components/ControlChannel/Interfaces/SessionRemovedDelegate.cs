using Shared.Client.Logic.Components.ControlChannel.Types;

namespace Shared.Client.Logic.Components.ControlChannel.Interfaces
{
    /// <summary>
    /// The gateway removed the client's session.
    /// </summary>
    public delegate void SessionRemovedDelegate(SessionRemoved sessionRemoved);
}
