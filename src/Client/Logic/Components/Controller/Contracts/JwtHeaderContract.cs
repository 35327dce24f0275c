/*
 * Maps a JWT header: the alg and typ strings and the zip field, which is read as a Zip value.
 */
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class JwtHeaderContract
    {
        [DataMember(Name = "alg")]
        public string Algorithm { get; set; }
        
        [DataMember(Name = "typ")]
        public string Type { get; set; }

        [DataMember(Name = "zip")]
        public Zip Zip { get; set; }
    }
}
