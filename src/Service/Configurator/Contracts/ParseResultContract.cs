using System.Runtime.Serialization;

namespace Shared.Service.Configurator.Contracts
{
    /// <summary>
    /// The outcome of one supplied setting of a setup request.
    /// </summary>
    [DataContract]
    public class ParseResultContract
    {
        [DataMember(Name = "success")]
        public bool Success { get; set; }

        [DataMember(Name = "response")]
        public string Response { get; set; }
    }
}
