namespace Shared.Client.Logic.Components.Controller.Interfaces
{
    /// <summary>
    /// Marks the controller API of a signed-in session. Nothing is called through it; users take
    /// ControllerApi itself.
    /// </summary>
    public interface IControllerApi
    {
    }
}
