namespace Shared.Client.Logic.Components.Ui.Types
{
    /// <summary>
    /// What an interface sends when it is ready; the legacy interface sends none, so sign-in
    /// proceeds automatically unless an interface says otherwise.
    /// </summary>
    public class ReadyParams
    {
        public bool AutoLogin { get; set; } = true;
    }
}
