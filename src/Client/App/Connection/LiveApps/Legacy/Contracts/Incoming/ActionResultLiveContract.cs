using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Legacy.Contracts.Incoming
{
    /// <summary>
    /// The answer to a task, by the task's id; its names are the parameter names of the
    /// receiving setTaskResult, so the fields bind by name there.
    /// </summary>
    [DataContract]
    public class ActionResultLiveContract
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "result")]
        public object Result { get; set; }
    }
}
