using Shared.Client.Logic.Components.ControlChannel.Types;

namespace Shared.Client.Logic.Components.ControlChannel.Interfaces
{
    /// <summary>
    /// The gateway announced that a token is revoked.
    /// </summary>
    public delegate void TokenRevocationDelegate(TokenRevocation tokenRevocation);
}
