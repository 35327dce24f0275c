using Shared.Client.App.Connection.LiveApps.Empower.View.Data;

namespace Shared.Client.App.Connection.LiveApps.Empower.View
{
    /// <summary>
    /// The screen while the session ends; it shows no state.
    /// </summary>
    public static class DisconnectingView
    {
        public static object GetContract()
        {
            return new ViewContract { View = "disconnecting" };
        }
    }
}
