/*
 * Remedy action of type enterPasswordCredentials that takes a message and an optional
 * success-check flag. It adds a password property, serialized as password, which is set apart from
 * the constructor.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Legacy.Contracts
{
    [DataContract]
    public class LiveEnterPasswordCredentialsActionContract : LiveRemedyActionContract
    {
        public override string Type => "enterPasswordCredentials";

        public LiveEnterPasswordCredentialsActionContract(string message, bool showSuccessfulCheck = false) : base(message)
        {
            ShowSuccessfulCheck = showSuccessfulCheck;
        }

        [DataMember(Name = "password")]
        public string Password { get; set; }
    }
}
