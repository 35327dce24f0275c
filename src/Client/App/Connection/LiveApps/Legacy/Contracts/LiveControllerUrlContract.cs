/*
 * Login action of type controllerUrl that adds a controller-url error message and three plain
 * boolean flags: spaKeyInMemory, clearControllerUrl and savedUrl.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Legacy.Contracts
{
    public class LiveControllerUrlContract : LiveLoginContract
    {
        [DataMember(Name = "controllerUrlErrorMessage")]
        public string ControllerUrlErrorMessage;

        [DataMember(Name = "spaKeyInMemory")]
        public bool SpaKeyInMemory;

        [DataMember(Name = "clearControllerUrl")]
        public bool ClearControllerUrl;

        [DataMember(Name = "savedUrl")]
        public bool SavedUrl;

        public override string Type => "controllerUrl";
    }
}
