using System.Collections.Generic;
using System.Runtime.Serialization;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.View.Data
{
    /// <summary>
    /// The screen of a signed-in session; View is the connection status. Prompts lists the pending
    /// prompts in their legacy form, or as a PromptContract, each under the id to answer it by;
    /// Apps lists the apps appTriggered opens by id.
    /// </summary>
    [DataContract]
    public class ConnectedViewContract : ViewContract
    {
        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }

        [DataMember(Name = "statusMessage")]
        public string StatusMessage { get; set; }

        [DataMember(Name = "sites")]
        public List<LiveServiceContract> Sites { get; set; }

        [DataMember(Name = "prompts")]
        public List<LiveActionContract> Prompts { get; set; }

        [DataMember(Name = "apps")]
        public List<ListedAppContract> Apps { get; set; }
    }
}
