using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    /// <summary>
    /// The app shortcut of an entitlement, as the interface gets it. Nothing reads its fields
    /// yet, so none are declared.
    /// </summary>
    [DataContract]
    public class AppShortcutContract
    {
    }
}
