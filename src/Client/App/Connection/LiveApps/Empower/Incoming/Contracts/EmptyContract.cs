using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    /// <summary>
    /// A command with no arguments; its logic class alone says what it does.
    /// </summary>
    [DataContract]
    public class EmptyContract
    {
    }
}
