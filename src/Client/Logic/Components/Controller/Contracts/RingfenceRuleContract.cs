/*
 * Maps a named ringfence rule and its list of actions.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class RingfenceRuleContract
    {
        /// <summary>
        /// A public field, not a property, yet still serialized because it carries DataMember.
        /// </summary>
        [DataMember(Name = "actions")]
        public List<RingfenceActionContract> Actions;

        [DataMember(Name = "name")]
        public string Name { get; set; }
    }
}
