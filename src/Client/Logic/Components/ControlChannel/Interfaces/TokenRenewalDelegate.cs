using Shared.Client.Logic.Components.ControlChannel.Types;

namespace Shared.Client.Logic.Components.ControlChannel.Interfaces
{
    /// <summary>
    /// The gateway announced that a token must be renewed.
    /// </summary>
    public delegate void TokenRenewalDelegate(TokenRenewal tokenRenewal);
}
