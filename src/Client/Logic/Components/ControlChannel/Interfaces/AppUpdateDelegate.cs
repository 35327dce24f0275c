using Shared.Client.Logic.Components.ControlChannel.Contracts;

namespace Shared.Client.Logic.Components.ControlChannel.Interfaces
{
    /// <summary>
    /// The gateway sent the apps it offers and their state.
    /// </summary>
    public delegate void AppUpdateDelegate(AppsContract apps);
}
