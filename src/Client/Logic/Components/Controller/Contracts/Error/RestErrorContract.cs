using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts.Error
{
    /// <summary>
    /// The message of a controller error body.
    /// </summary>
    [DataContract]
    public class RestErrorContract
    {
        [DataMember(Name = "message")]
        public string Message { get; set; }
    }
}
