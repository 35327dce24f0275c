using System.Collections.Generic;
using System.Runtime.Serialization;
using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Legacy.Contracts
{
    /// <summary>
    /// The whole state the legacy interface shows, rebuilt and pushed whole on every change; it
    /// carries no difference to the previous push.
    /// </summary>
    [DataContract]
    public class LiveUiContract
    {
        [DataMember(Name = "controllerUrl")]
        public string ControllerUrl;

        [DataMember(Name = "identityProviderName")]
        public string IdentityProviderName;

        [DataMember(Name = "user")]
        public LiveUserContract User;

        /// <summary>
        /// The connection status name in lower case, e.g. "partiallyconnected".
        /// </summary>
        [DataMember(Name = "status")]
        public string Status;

        [DataMember(Name = "statusMessage")]
        public string StatusMessage;

        [DataMember(Name = "services")]
        public List<object> Services;

        [DataMember(Name = "entitlements")]
        public List<LiveEntitlementsInfo> Entitlements;

        [DataMember(Name = "versions")]
        public LiveProductVersionsContract Versions;

        [DataMember(Name = "settings")]
        public LiveAppSettingsContract Settings;

        [DataMember(Name = "ringfenceRules")]
        public List<RingfenceRuleContract> RingfenceRules;

        [DataMember(Name = "tunService")]
        public LiveTunServiceContract LiveTunServiceContract;

        [DataMember(Name = "hasPendingVersionUpdate")]
        public bool HasPendingVersionUpdate;

        /// <summary>
        /// The pending tasks, each under the id the interface answers it with.
        /// </summary>
        [DataMember(Name = "tasks")]
        public List<LiveActionContract> Tasks = new List<LiveActionContract>();
    }
}
