namespace Shared.Base.Types
{
    /// <summary>
    /// Whether a polled logic has finished its work (Idle) or still has some pending (Working).
    /// </summary>
    public enum LogicStatus
    {
        Idle,
        Working
    }
}
