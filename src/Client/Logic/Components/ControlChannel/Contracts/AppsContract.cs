/*
 * Wraps the "apps" JSON object as a dictionary that maps string keys to AppContract entries.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.ControlChannel.Contracts
{
    [DataContract]
    public class AppsContract
    {
        [DataMember(Name = "apps")]
        public Dictionary<string, AppContract> Apps { get; set; }
    }
}
