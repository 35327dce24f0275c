/*
 * Maps a reply holding a single public key string under "publicKey".
 */
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class PublicKeyContract
    {
        [DataMember(Name = "publicKey")]
        public string PublicKey { get; set; }
    }
}
