/*
 * Declares a data-contract record for one app entry. Each property is serialized under the key
 * given in its DataMember Name, so DisplayName maps to "displayName". No member is marked
 * required, so a key missing from the input leaves that property null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.ControlChannel.Contracts
{
    [DataContract]
    public class AppContract
    {
        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }

        [DataMember(Name = "status")]
        public string Status { get; set; }

        [DataMember(Name = "appData")]
        public AppDataContract AppData { get; set; }

        [DataMember(Name = "remedies")]
        public List<AppRemedyContract> Remedies { get; set; }
    }
}
