namespace Shared.Client.Logic.Components.Ui.Types
{
    /// <summary>
    /// The connection state shown to interfaces; the legacy interface gets the member name in
    /// lower case, so the names are wire values.
    /// </summary>
    public enum ConnectionStatus
    {
        NotConnected,
        Connecting,
        Connected,
        PartiallyConnected,
        NoneConnected,
        Disconnecting
    }
}
