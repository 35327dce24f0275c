/*
 * No-op idle logic whose Process does nothing, so it never raises OnTrigger.
 */
using Shared.Base.Types;

namespace Shared.Client.Logic.Components.Controller
{
    public class NullClientIdleLogic : IClientIdleLogic
    {
        public event TriggerDelegate OnTrigger;

        public void Process(Time currentTime)
        {
        }

        private void Dummy()
        {
            OnTrigger?.Invoke();
        }
    }
}
