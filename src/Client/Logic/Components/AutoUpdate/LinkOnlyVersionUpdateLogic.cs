/*
 * Offers a client update only as a link: triggering stores the URL, marks an update pending and
 * shows a show-link action in the action center, replacing any earlier one. Nothing is downloaded
 * or installed, so StartUpdating always reports false.
 */
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.Logic.Components.AutoUpdate
{
    public class LinkOnlyVersionUpdateLogic : IVersionUpdateLogic
    {
        private readonly IActionCenterProvider _actionCenter;
        /// <summary>
        /// Once TriggerVersionUpdate sets it, nothing here clears it.
        /// </summary>
        private bool _pendingUpdate;
        private string _url;
        private NewClientUpdateAction _action;

        public LinkOnlyVersionUpdateLogic(IActionCenterProvider actionCenter)
        {
            _actionCenter = actionCenter;
        }

        private void RemoveOldActionIfExists()
        {
            if (_action is null)
            {
                return;
            }
            _actionCenter.RemoveRequest(_action, true);
        }

        public bool TriggerVersionUpdate(string url)
        {
            _url = url;
            _pendingUpdate = true;
            // The previous action is removed silently before the new one is requested, so at most
            // one link action from this instance is shown.
            RemoveOldActionIfExists();

            NewClientUpdateAction action = new NewClientUpdateAction
            {
                UpdateState = "show-link",
                UpdateLink = url
            };

            action.OnCancel += () =>
            {
                _actionCenter.RemoveRequest(action, false);
            };
            _actionCenter.RequestNewInput(action);

            _actionCenter.HasPendingVersionUpdate = _pendingUpdate;
            _action = action;

            return true;
        }

        public bool HasPendingVersionUpdate()
        {
            return _pendingUpdate;
        }

        public void ConfirmVersionUpdate()
        {
            // Confirming just shows the link again for the last URL; before any trigger, that URL
            // is null.
            TriggerVersionUpdate(_url);
        }

        public bool StartUpdating()
        {
            return false;
        }
    }
}
