using Shared.Base.Types;

namespace Shared.Client.Logic.Components.Controller
{
    /// <summary>
    /// Signs the user out after system idle time; polled once per logic pass. It cannot see the
    /// idle time itself, the system information provider reports it.
    /// </summary>
    public interface IClientIdleLogic
    {
        event TriggerDelegate OnTrigger;

        void Process(Time currentTime);
    }
}
