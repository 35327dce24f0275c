/*
 * Wraps GetConfig's status entries under the key "configs". ToString renders the list with the
 * ToArrayString extension, mainly for logging.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Shared.Extensions;

namespace Shared.Service.Configurator.Contracts
{
    [DataContract]
    public class StoredConfigurationContract
    {
        [DataMember(Name = "configs")]
        public List<ConfigurationInformationContract> Configs { get; set; }
        
        public override string ToString()
        {
            return $"{nameof(Configs)}: {Configs.ToArrayString()}";
        }
    }
}
