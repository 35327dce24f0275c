namespace Shared.Client.Logic.Components.Controller
{
    /// <summary>
    /// Raised when the idle limit is reached.
    /// </summary>
    public delegate void TriggerDelegate();
}
