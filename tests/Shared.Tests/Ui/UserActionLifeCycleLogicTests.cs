using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Shared.Client.App;
using Shared.Base.Types;
using Shared.Client.App.Connection.LiveApps.Empower;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.App.Connection.LiveApps.Empower.View.Data;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;
using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Client.Logic.Components.ControlChannel;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Resources;
using Shared.Tests.Controller;
using StandIn.Hosts;
using Xunit;

namespace Shared.Tests.Ui
{
    public class UserActionLifeCycleLogicTests
    {
        [Fact]
        public void MessageOfTheDayIsPendingUntilTheInterfaceAnswersIt()
        {
            var center = new ActionCenter(ClientType.Headless);
            // The two null dependencies are not reached by the paths these tests take.
            var logic = new UserActionLifeCycleLogic(center, null, null);

            logic.Consume(new List<IConsumable> { new MotdConsumable("Welcome") }, null);

            var action = Assert.Single(center.GetPendingConsumerActions());
            // The id passed to CreateContract is carried into the contract, so the interface can
            // match its answer to the action.
            var contract = Assert.IsType<LiveMotdActionContract>(action.CreateContract("7"));
            Assert.Equal("7", contract.Id);
            Assert.Equal("Welcome", contract.Message);
            Assert.True(contract.IsRemedyAction);
            // The "type" property is the name the interface uses to pick how to show the action.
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
            var logic = new UserActionLifeCycleLogic(center, null, null);
            var listener = new Listener();

            // Consume accepts a null list.
            logic.Consume(null, null);
            logic.CreateUserInteraction(new PasswordWarningConsumable("Password expires", "2030-01-01"), listener, null);
            var action = Assert.Single(center.GetPendingConsumerActions());
            var contract = Assert.IsType<LiveDisplayMessageActionContract>(action.CreateContract("1"));
            // The message and the date are joined as "text (date)": "Password expires" and
            // "2030-01-01" give "Password expires (2030-01-01)".
            Assert.Equal("Password expires (2030-01-01)", contract.Message);

            action.Cancel();
            // The second Cancel has no effect, so the listener is told only once.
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
            // An interaction the interfaces cannot show finishes at once, taking the count from 1
            // to 2.
            Assert.Equal(2, listener.Finished);
        }

        [Fact]
        public void GatewaysPasswordRemedyGoesToTheControllerAndIsAskedAgainUntilTaken()
        {
            using var hosts = new StandInHosts("user", "password");
            hosts.Start();
            using var client = new ControllerClient();
            using var receiver = SignIn(hosts, client, out var center, out var logic, out var gateway);

            gateway.on_password_authentication("Password again", "suffix", hosts.ProviderId.ToString(), "a1", "Local");
            var action = Assert.Single(center.GetPendingConsumerActions());
            var contract = Assert.IsType<LiveEnterPasswordCredentialsActionContract>(action.CreateContract("3"));
            Assert.Equal("Password again", contract.Message);
            Assert.Equal("enterPasswordCredentials", JObject.FromObject(contract)["type"].ToString());

            // The controller is asked on the next pass, not inside the interface's answer.
            var token = client.Tokens.ClaimsToken;
            Answer(action, "wrong");
            // Answering alone does not remove the action; it stays pending until a pass has asked
            // the controller.
            Assert.Same(action, Assert.Single(center.GetPendingConsumerActions()));
            logic.Process(Time.GetTimeInSecondsSinceStart());
            Assert.Same(action, Assert.Single(center.GetPendingConsumerActions()));
            var shown = action.CreateContract("3");
            Assert.True(shown.HasError);
            // A rejected password is shown as an error on the same action, which is asked again.
            Assert.Equal(DisplayMessages.InvalidPassword, shown.ErrorMessage);
            Assert.Same(token, client.Tokens.ClaimsToken);

            Answer(action, "password");
            logic.Process(Time.GetTimeInSecondsSinceStart());
            Assert.Empty(center.GetPendingConsumerActions());
            Assert.NotSame(token, client.Tokens.ClaimsToken);
        }

        [Fact]
        public void GatewaysOtpRemedyGetsASeedAndIsAskedAgainUntilTheControllerTakesTheCode()
        {
            using var hosts = new StandInHosts("user", "password");
            hosts.Start();
            using var client = new ControllerClient();
            using var receiver = SignIn(hosts, client, out var center, out var logic, out var gateway);

            // The seed is asked for on the next pass; only then is the action shown.
            gateway.on_otp_authentication("Code please", "suffix", hosts.ProviderId.ToString(), "a2", "Local");
            // Nothing is pending until Process has fetched the seed.
            Assert.Empty(center.GetPendingConsumerActions());
            logic.Process(Time.GetTimeInSecondsSinceStart());
            var action = Assert.IsType<OtpAction>(Assert.Single(center.GetPendingConsumerActions()));
            Assert.Equal("Code please", action.Message);
            // The seed holds the secret used later to compute a code the controller accepts.
            var seed = Assert.IsType<SecretOtp>(action.Seed);

            // The Empower interface answers with respondMfaCode by the id its view lists the prompt
            // under, and an unknown id answers nothing; the controller is asked on the next pass.
            var token = client.Tokens.ClaimsToken;
            var empower = new EmpowerIncomingContractLogic(new EmpowerActionCenter(center));
            // Only a connected view lists the prompts.
            center.ConnectionStatus = ConnectionStatus.Connected;
            var prompt = Assert.Single(((ConnectedViewContract)empower.GetView()).Prompts);
            Assert.Equal("mfaCode", prompt.Type);
            var rpc = new EmpowerRpcService(empower);
            // An unknown id throws with "Could not find task:" followed by the id, and nothing is
            // answered.
            Assert.Equal("Could not find task:nope", Assert.Throws<InvalidOperationException>(() => rpc.respondMfaCode("nope", "654321")).Message);
            rpc.respondMfaCode(prompt.Id, "123456");
            Assert.Same(action, Assert.Single(center.GetPendingConsumerActions()));
            logic.Process(Time.GetTimeInSecondsSinceStart());
            Assert.Same(action, Assert.Single(center.GetPendingConsumerActions()));
            Assert.Equal(DisplayMessages.InvalidOtp, action.ErrorMessage.Message);
            Assert.Same(token, client.Tokens.ClaimsToken);

            // A code derived from the seed's secret is one the controller takes.
            rpc.respondMfaCode(prompt.Id, ControllerClient.Totp(seed.Secret));
            logic.Process(Time.GetTimeInSecondsSinceStart());
            Assert.Empty(center.GetPendingConsumerActions());
            Assert.NotSame(token, client.Tokens.ClaimsToken);
        }

        /// <summary>
        /// Signs the client in at the hosts and joins its user-action logic to a gateway's remedies.
        /// </summary>
        private static ControlChannelReceiver SignIn(StandInHosts hosts, ControllerClient client, out ActionCenter center,
            out UserActionLifeCycleLogic logic, out ControlChannelClientRpcService gateway)
        {
            var loginData = ControllerClient.LoginData("user", "password");
            loginData.ControllerUrl = new ControllerUrl(hosts.ControllerUrl);
            // The controller is set before Login, which signs in against it.
            client.LoginApi.SetNewController(loginData.ControllerUrl, out _);
            client.LoginApi.Login(loginData, new AuthenticationDisplayMessages("denied"));
            center = new ActionCenter(ClientType.Headless);
            logic = new UserActionLogicFactory(center, client.Api).Create(loginData);
            gateway = new ControlChannelClientRpcService();
            // The receiver joins the gateway's callbacks to the logic and the client's tokens. The
            // caller disposes it.
            return new ControlChannelReceiver("gateway", gateway, logic, client.Tokens);
        }

        private static void Answer(IAction action, string password)
        {
            // Builds the answer as the interface sends it: JSON with id "3" and the password,
            // turned into the action's contract type.
            action.SubmitResponse(JObject.FromObject(new { id = "3", password }).ToObject(action.ContractType) as LiveActionContract);
        }

        /// <summary>
        /// Counts how often an interaction reports that it has finished.
        /// </summary>
        private class Listener : IUserActionEndListener
        {
            public int Finished { get; private set; }

            public void UserActionFinished() => Finished++;
        }

        /// <summary>
        /// A consumable that none of the interfaces can show.
        /// </summary>
        private class Unknown : IConsumable
        {
        }
    }
}
