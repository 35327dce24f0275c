using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.Components.ClientApps.Interfaces
{
    /// <summary>
    /// Shows one user action on behalf of an app; only one such action exists at a time.
    /// </summary>
    public interface IUserActionInteractionProvider
    {
        /// <summary>
        /// Replaces any action created here before; the listener hears when the new one ends.
        /// </summary>
        void CreateUserInteraction(IConsumable consumable, IUserActionEndListener listener, ConsumableProperties properties);

        /// <summary>
        /// Withdraws the action created here, if any, without telling its listener.
        /// </summary>
        void TryRemoveExisting();
    }
}
