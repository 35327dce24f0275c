/*
 * Login action of type credentials that holds a username and password and a credentials error
 * message. It also carries flags for remember me and for whether credential storage is available.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Legacy.Contracts
{
    public class LiveCredentialProviderContract : LiveLoginContract
    {
        [DataMember(Name = "credentialsErrorMessage")]
        public string CredentialsErrorMessage;

        [DataMember(Name = "username")]
        public string Username;

        [DataMember(Name = "password")]
        public string Password;

        [DataMember(Name = "rememberMe")]
        public bool RememberMe;

        [DataMember(Name = "credentialStorageAvailable")]
        public bool CredentialStorageAvailable;

        public override string Type => "credentials";
    }
}
