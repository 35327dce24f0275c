using System.Collections.Generic;
using System.Runtime.Serialization;
using Shared.Client.App.Connection;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    /// <summary>
    /// One entitlement inside an entitlement token, as far as the interfaces show it: its name,
    /// what it allows, the conditions on it and its app shortcut.
    /// </summary>
    [DataContract]
    public class EntitlementContract
    {
        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }

        [DataMember(Name = "actions")]
        public List<LiveEntitlementActionContract> Actions { get; set; }

        [DataMember(Name = "conditions")]
        public List<string> Conditions { get; set; }

        [DataMember(Name = "appShortcut")]
        public AppShortcutContract AppShortcut { get; set; }
    }
}
