/*
 * Base data contract for actions exchanged with the live UI, carrying an id, error state, a remedy
 * flag and a type tag under fixed member names.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Legacy.Contracts
{
    [DataContract]
    public abstract class LiveActionContract
    {
        [DataMember(Name = "id")]
        public string Id;

        [DataMember(Name = "errorMessage")]
        public string ErrorMessage;

        /// <summary>
        /// Each subclass returns a constant string here, serialized as type so the receiver can
        /// tell the action kinds apart.
        /// </summary>
        [DataMember(Name = "type")]
        public abstract string Type { get; }

        [DataMember(Name = "hasError")]
        public bool HasError;

        [DataMember(Name = "isRemedyAction")]
        public bool IsRemedyAction;

        public override string ToString()
        {
            return string.Format("Id: {0}, ErrorMessage: {1}, Type: {2}", Id, ErrorMessage, Type);
        }
    }
}
