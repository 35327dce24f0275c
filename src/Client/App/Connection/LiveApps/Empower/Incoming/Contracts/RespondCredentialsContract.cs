using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    /// <summary>
    /// A password in clear text for the prompt with this id; it must stay out of logs.
    /// </summary>
    [DataContract]
    public class RespondCredentialsContract
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "password")]
        public string Password { get; set; }
    }
}
