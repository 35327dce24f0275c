namespace Shared.Client.Logic.Components.Ui.ProviderActions.Types
{
    /// <summary>
    /// A sign-in step an interface can show as its own screen.
    /// </summary>
    public interface IViewAction
    {
    }
}
