/*
 * Remedy action of type messageOfTheDay that only forwards its message to the base, and it
 * suppresses the analyzer's class-name suffix rule.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Legacy.Contracts
{
#pragma warning disable CA1711 // Remove the "Message" suffix to class name
    [DataContract]
    public class LiveMotdActionContract : LiveRemedyActionContract
#pragma warning restore CA1711 // Remove the "Message" suffix to class name
    {
        public override string Type => "messageOfTheDay";

        public LiveMotdActionContract(string message) : base(message)
        {
        }
    }
}
