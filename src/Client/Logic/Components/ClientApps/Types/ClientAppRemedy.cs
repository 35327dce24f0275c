namespace Shared.Client.Logic.Components.ClientApps.Types
{
    /// <summary>
    /// One step the user must take before an app opens; Method is the name of the gateway's
    /// control-channel call for the same request, such as "on_display_message". Only active
    /// remedies are asked.
    /// </summary>
    public class ClientAppRemedy
    {
        public ClientAppRemedy(string method, ClientAppRemedyParams parameters, bool active)
        {
            Method = method;
            Params = parameters;
            Active = active;
        }

        public string Method { get; }

        public ClientAppRemedyParams Params { get; }

        public bool Active { get; }
    }
}
