using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Legacy.Contracts
{
    /// <summary>
    /// Base of the tasks that only inform or ask after sign-in; they always count as remedy
    /// actions.
    /// </summary>
    [DataContract]
    public abstract class LiveRemedyActionContract : LiveActionContract
    {
        [DataMember(Name = "message")]
        public string Message;

        [DataMember(Name = "showSuccessfulCheck")]
        public bool ShowSuccessfulCheck;

        protected LiveRemedyActionContract(string message)
        {
            Message = message;
            IsRemedyAction = true;
        }
    }
}
