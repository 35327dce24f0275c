using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Legacy.Contracts
{
#pragma warning disable CA1711 // Remove the "Message" suffix to class name
    /// <summary>
    /// Remedy task that only shows a message; the type string must match what the interface
    /// expects.
    /// </summary>
    [DataContract]
    public class LiveDisplayMessageActionContract : LiveRemedyActionContract
#pragma warning restore CA1711 // Remove the "Message" suffix to class name
    {
        public override string Type => "display_message";

        public LiveDisplayMessageActionContract(string message) : base(message)
        {
        }
    }
}
