/*
 * Data contract for one remedy entry: a method string, its nested parameters object, and an
 * "active" flag, each bound to a fixed JSON key.
 */
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.ControlChannel.Contracts
{
    [DataContract]
    public class AppRemedyContract
    {
        [DataMember(Name = "method")]
        public string Method { get; set; }

        [DataMember(Name = "params")]
        public AppRemedyParamsContract Params { get; set; }

        [DataMember(Name = "active")]
        public bool Active { get; set; }
    }
}
