using System.Collections.Generic;
using Shared.Client.App;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserApproval;
using Xunit;

namespace Shared.Tests.Ui
{
    public class ActionCenterTests
    {
        [Fact]
        public void ProviderStateReachesTheInterfaceOnlyWhileNotificationsAreOn()
        {
            var center = new ActionCenter(ClientType.Headless);
            var names = new List<string>();
            var statuses = new List<ConnectionStatus>();
            center.OnDisplayNameUpdated += names.Add;
            center.OnConnectionStatus += statuses.Add;

            // While muted, the setters store the values but raise no events.
            center.ShouldNotifyConsumer = false;
            center.DisplayName = "Ann";
            center.ConnectionStatus = ConnectionStatus.Connecting;
            Assert.Empty(names);
            Assert.Empty(statuses);
            // The state is kept while muted and sent in full when asked.
            Assert.Equal("Ann", center.DisplayName);

            center.ShouldNotifyConsumer = true;
            // Pushes each current value once, so each list ends up with exactly one entry.
            center.SendCurrentState();
            Assert.Equal(new[] { "Ann" }, names);
            Assert.Equal(new[] { ConnectionStatus.Connecting }, statuses);

            // Once notifications are back on, a change is raised at once without another
            // SendCurrentState.
            center.ConnectionStatus = ConnectionStatus.Connected;
            Assert.Equal(ConnectionStatus.Connected, statuses[^1]);
            Assert.Equal(ConnectionStatus.Connected, center.ConnectionStatus);
        }

        [Fact]
        public void RequestedInputIsPendingUntilRemoved()
        {
            var center = new ActionCenter(ClientType.Headless);
            var updates = 0;
            center.OnPendingConsumerActionsUpdated += () => updates++;
            var first = new NewClientUpdateAction { UpdateState = "informed" };
            var second = new ControllerUrlLoginAction();

            center.RequestNewInput(first);
            center.RequestNewInput(second);
            // Requesting a pending action again keeps its place and only tells the interfaces.
            center.RequestNewInput(first);
            Assert.Equal(new object[] { first, second }, center.GetPendingConsumerActions());
            // Three updates: two new requests plus the repeat of first. The pending list still
            // holds first only once.
            Assert.Equal(3, updates);

            // Passing false here notifies the interfaces, so the count rises to 4.
            center.RemoveRequest(first, false);
            Assert.Equal(new object[] { second }, center.GetPendingConsumerActions());
            Assert.Equal(4, updates);

            // Passing true removes the request without an update, so the count stays at 4.
            center.RemoveRequest(second, true);
            Assert.Empty(center.GetPendingConsumerActions());
            Assert.Equal(4, updates);

            // Muted requests are kept for the next full push; clean-up drops them.
            center.ShouldNotifyConsumer = false;
            center.RequestNewInput(first);
            Assert.Equal(4, updates);
            Assert.Single(center.GetPendingConsumerActions());
            center.CleanUp();
            Assert.Empty(center.GetPendingConsumerActions());
        }

        [Fact]
        public void ApprovalIsAskedOnEachConnectUntilGiven()
        {
            var center = new ActionCenter(ClientType.Headless);
            // With false, no approval is needed and nothing is requested.
            new UserApprovalLogic(center, false).ShowUserApprovalIfNeeded();
            Assert.Empty(center.GetPendingConsumerActions());

            var logic = new UserApprovalLogic(center, true);
            logic.ShowUserApprovalIfNeeded();
            var action = Assert.IsType<UserApprovalAction>(Assert.Single(center.GetPendingConsumerActions()));
            action.Cancel();
            Assert.Empty(center.GetPendingConsumerActions());

            // A cancelled approval is asked again on the next connect. After Approve, the next
            // call adds nothing.
            logic.ShowUserApprovalIfNeeded();
            action.Approve();
            logic.ShowUserApprovalIfNeeded();
            Assert.Empty(center.GetPendingConsumerActions());
        }
    }
}
