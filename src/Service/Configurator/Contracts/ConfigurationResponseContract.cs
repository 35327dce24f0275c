using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Shared.Service.Configurator.Contracts
{
    /// <summary>
    /// Answer to a setup request: one result per supplied setting; Success is true when any of
    /// them succeeded.
    /// </summary>
    [DataContract]
    public class ConfigurationResponseContract
    {
        [DataMember(Name = "success")]
        public bool Success { get; set; }

        [DataMember(Name = "results")]
        public List<ParseResultContract> Results { get; set; }
    }
}
