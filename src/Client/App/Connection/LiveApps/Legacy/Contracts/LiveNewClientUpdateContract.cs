/*
 * Remedy action of type client_new_update carrying an update state and a link. Its parameterless
 * constructor passes an empty message to the base.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Legacy.Contracts
{
    public class LiveNewClientUpdateContract : LiveRemedyActionContract
    {
        [DataMember(Name = "updateState")]
        public string UpdateState;

        [DataMember(Name = "updateLink")]
        public string UpdateLink;

        public override string Type => "client_new_update";

        public LiveNewClientUpdateContract() : base("")
        {
        }
    }
}
