/*
 * One status entry per setting in GetConfig's answer. Value and Response default to empty strings,
 * so entries that never set them serialize as "" rather than null.
 */
using System.Runtime.Serialization;

namespace Shared.Service.Configurator.Contracts
{
    [DataContract]
    public class ConfigurationInformationContract
    {
        /// <summary>
        /// Holds one of ConfigureParser's identifier constants. The member is marked required for
        /// serialization.
        /// </summary>
        [DataMember(Name = "type", IsRequired = true)]
        public string Identifier { get; set; }

        [DataMember(Name = "value")]
        public string Value { get; set; } = "";

        [DataMember(Name = "configured")]
        public bool Configured { get; set; }

        [DataMember(Name = "response")]
        public string Response { get; set; } = "";

        public override string ToString()
        {
            return $"{nameof(Identifier)}: {Identifier}, {nameof(Value)}: {Value}, {nameof(Configured)}: {Configured}, {nameof(Response)}: {Response}";
        }
    }
}
