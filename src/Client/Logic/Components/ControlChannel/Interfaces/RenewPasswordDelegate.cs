using Shared.Client.Logic.Components.ControlChannel.Types;

namespace Shared.Client.Logic.Components.ControlChannel.Interfaces
{
    /// <summary>
    /// The gateway asks the user for the password.
    /// </summary>
    public delegate void RenewPasswordDelegate(RemedyEnterPassword remedyEnterPassword);
}
