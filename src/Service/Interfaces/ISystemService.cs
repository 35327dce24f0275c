namespace Shared.Service.Interfaces
{
    /// <summary>
    /// Marks the application that runs as a system service; starting and stopping it is left to
    /// the host program, which calls the application itself.
    /// </summary>
    public interface ISystemService
    {
    }
}
