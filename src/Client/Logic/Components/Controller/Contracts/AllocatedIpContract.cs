/*
 * Holds the allocated address the controller reports, as two strings read from the keys "v4" and
 * "v6".
 */
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class AllocatedIpContract
    {
        [DataMember(Name = "v4")]
        public string V4 { get; set; }

        [DataMember(Name = "v6")]
        public string V6 { get; set; }
    }
}
