using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Shared.Service.Configurator.Contracts
{
    /// <summary>
    /// The service's connection status text and the last sign-in errors; Errors is null when
    /// there are none to report.
    /// </summary>
    [DataContract]
    public class StatusContract
    {
        [DataMember(Name = "status")]
        public string Status { get; set; }

        [DataMember(Name = "errors")]
        public List<string> Errors { get; set; }
    }
}
