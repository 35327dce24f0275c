using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    /// <summary>
    /// An answer to the prompt with this id that carries nothing else.
    /// </summary>
    [DataContract]
    public class RespondGenericContract
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }
    }
}
