using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    /// <summary>
    /// A username and password in clear text; the password must stay out of logs.
    /// </summary>
    [DataContract]
    public class LoginCredentialsContract
    {
        [DataMember(Name = "username")]
        public string Username { get; set; }

        [DataMember(Name = "password")]
        public string Password { get; set; }

        [DataMember(Name = "rememberMe")]
        public bool RememberMe { get; set; }
    }
}
