using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Shared.Client.App;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;
using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.UserAction;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Xunit;

namespace Shared.Tests.Ui
{
    public class UserActionLifeCycleLogicTests
    {
        [Fact]
        public void MessageOfTheDayIsPendingUntilTheInterfaceAnswersIt()
        {
            var center = new ActionCenter(ClientType.Headless);
            var logic = new UserActionLifeCycleLogic(center);

            logic.Consume(new List<IConsumable> { new MotdConsumable("Welcome") }, null);

            var action = Assert.Single(center.GetPendingConsumerActions());
            var contract = Assert.IsType<LiveMotdActionContract>(action.CreateContract("7"));
            Assert.Equal("7", contract.Id);
            Assert.Equal("Welcome", contract.Message);
            Assert.True(contract.IsRemedyAction);
            Assert.Equal("messageOfTheDay", JObject.FromObject(contract)["type"].ToString());

            // The answer comes back as the legacy interface sends it: JSON turned into the
            // action's contract type.
            var answer = JObject.FromObject(contract).ToObject(action.ContractType) as LiveActionContract;
            action.SubmitResponse(answer);
            Assert.Empty(center.GetPendingConsumerActions());
        }

        [Fact]
        public void AppInteractionEndsOnceAndCanBeWithdrawnSilently()
        {
            var center = new ActionCenter(ClientType.Headless);
            var logic = new UserActionLifeCycleLogic(center);
            var listener = new Listener();

            logic.Consume(null, null);
            logic.CreateUserInteraction(new PasswordWarningConsumable("Password expires", "2030-01-01"), listener, null);
            var action = Assert.Single(center.GetPendingConsumerActions());
            var contract = Assert.IsType<LiveDisplayMesssageActionContract>(action.CreateContract("1"));
            Assert.Equal("Password expires (2030-01-01)", contract.Message);

            action.Cancel();
            action.Cancel();
            Assert.Equal(1, listener.Finished);
            Assert.Empty(center.GetPendingConsumerActions());

            // A new interaction replaces the old one; withdrawing it does not tell the listener.
            logic.CreateUserInteraction(new MotdConsumable("a"), listener, null);
            logic.CreateUserInteraction(new MotdConsumable("b"), listener, null);
            var pending = Assert.Single(center.GetPendingConsumerActions());
            Assert.Equal("b", ((LiveMotdActionContract)pending.CreateContract("2")).Message);
            logic.TryRemoveExisting();
            Assert.Empty(center.GetPendingConsumerActions());
            Assert.Equal(1, listener.Finished);

            // Nothing the interfaces can show ends at once.
            logic.CreateUserInteraction(new Unknown(), listener, null);
            Assert.Equal(2, listener.Finished);
        }

        private class Listener : IUserActionEndListener
        {
            public int Finished { get; private set; }

            public void UserActionFinished() => Finished++;
        }

        private class Unknown : IConsumable
        {
        }
    }
}
