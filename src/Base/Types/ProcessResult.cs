namespace Shared.Base.Types
{
    /// <summary>
    /// The outcome of one step of a polled logic.
    /// </summary>
    public enum ProcessResult
    {
        Success,
        Failed,
        Continue,
        Aborted
    }
}
