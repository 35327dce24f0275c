using System.Runtime.Serialization;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.View.Data
{
    /// <summary>
    /// A remedy prompt the legacy interface has no form for, shown to the Empower interface only;
    /// Type names the respond call that answers it by Id.
    /// </summary>
    [DataContract]
    public class PromptContract : LiveRemedyActionContract
    {
        private readonly string _type;

        public PromptContract(string type, string message) : base(message)
        {
            _type = type;
        }

        public override string Type => _type;
    }
}
