namespace Shared.Client.Logic.Components.ControlChannel.Interfaces
{
    /// <summary>
    /// Why a control channel closed or could not be opened.
    /// </summary>
    public enum DisconnectReason
    {
        General,
        InternalServerError,
        ApiIncompatible,
        Undefined
    }
}
