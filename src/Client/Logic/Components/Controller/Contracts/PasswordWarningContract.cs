using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    /// <summary>
    /// The controller's warning that the password expires soon; Expires is kept as the text the
    /// controller sent.
    /// </summary>
    [DataContract]
    public class PasswordWarningContract
    {
        [DataMember(Name = "message")]
        public string Message { get; set; }

        [DataMember(Name = "expires")]
        public string Expires { get; set; }
    }
}
