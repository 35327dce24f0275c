/*
 * Remedy action of type enterPasswordSaml that adds a name field, serialized as name. The
 * constructor sets the name together with the message and the optional success-check flag.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Legacy.Contracts
{
    [DataContract]
    public class LiveEnterPasswordSamlActionContract : LiveRemedyActionContract
    {
        [DataMember(Name = "name")]
        public string Name;

        public override string Type => "enterPasswordSaml";

        public LiveEnterPasswordSamlActionContract(string name, string message, bool showSuccessfulCheck = false) : base(message)
        {
            Name = name;
            ShowSuccessfulCheck = showSuccessfulCheck;
        }
    }
}
