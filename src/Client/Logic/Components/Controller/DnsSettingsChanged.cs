namespace Shared.Client.Logic.Components.Controller
{
    /// <summary>
    /// The controller sent other DNS settings; ControllerApi.DnsSettings holds them.
    /// </summary>
    public delegate void DnsSettingsChanged();
}
