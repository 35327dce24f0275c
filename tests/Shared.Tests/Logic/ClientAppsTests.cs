using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Shared.Client.App;
using Shared.Client.App.Connection.LiveApps.Empower;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.App.Connection.LiveApps.Empower.View.Data;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;
using Shared.Client.Logic.Components.ClientApps;
using Shared.Client.Logic.Components.ClientApps.Interaction.Exceptions;
using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction;
using Xunit;

namespace Shared.Tests.Logic
{
    public class ClientAppsTests
    {
        /// <summary>
        /// Records launches instead of opening anything.
        /// </summary>
        private class RecordingLauncher : IAppLauncher
        {
            public List<Uri> Launched { get; } = new List<Uri>();

            public void Launch(Uri uri) => Launched.Add(uri);
        }

        /// <summary>
        /// wiki has one active and one inactive reason remedy, mail is blocked, and crm has an
        /// active display-message remedy. Newtonsoft accepts the single quotes.
        /// </summary>
        private const string Apps = @"{
            'wiki': {'displayName': 'Wiki', 'status': 'remedy', 'appData': {'url': 'https://wiki.example/', 'colorCode': 1}, 'remedies': [
                {'method': 'on_reason', 'params': {'message': 'Why?', 'actionIdentifier': 'r1'}, 'active': true},
                {'method': 'on_reason', 'params': {'message': 'Old', 'actionIdentifier': 'r2'}, 'active': false}]},
            'mail': {'displayName': 'Mail', 'status': 'blocked', 'appData': {'url': 'https://mail.example/'}, 'remedies': []},
            'crm': {'displayName': 'CRM', 'status': 'remedy', 'appData': {'url': 'https://crm.example/'}, 'remedies': [
                {'method': 'on_display_message', 'params': {'message': 'Not on this device', 'actionIdentifier': 'd1'}, 'active': true}]}}";

        /// <summary>
        /// Parses the list, builds the logic and runs one pass before handing it back.
        /// </summary>
        private static (ActionCenter, RecordingLauncher, ClientAppLogic) Session(string apps = Apps, IAppLauncher appLauncher = null)
        {
            var center = new ActionCenter(ClientType.Headless);
            var source = new ClientAppSource
            {
                ClientApps = ClientAppParser.Parse(new AppsContract { Apps = JObject.Parse(apps).ToObject<Dictionary<string, AppContract>>() })
            };
            var launcher = new RecordingLauncher();
            var logic = new ClientAppLogic(center, source, new UserActionLifeCycleLogic(center, null, null), appLauncher ?? launcher);
            logic.Process();
            return (center, launcher, logic);
        }

        /// <summary>
        /// The interface answers each shown remedy; the next pass goes on.
        /// </summary>
        private static void AnswerAndPass(ActionCenter center, ClientAppLogic logic)
        {
            // Five passes bound the loop. Each pass answers every shown action by cancelling it,
            // then runs the logic again.
            for (var pass = 0; pass < 5; pass++)
            {
                foreach (var action in center.GetPendingConsumerActions())
                {
                    action.Cancel();
                }

                logic.Process();
            }
        }

        [Fact]
        public void TriggeredAppOpensAfterItsActiveRemediesOnce()
        {
            var (center, launcher, logic) = Session();

            center.TriggerApp("wiki");
            AnswerAndPass(center, logic);

            // Only the active remedy is shown, and the app opens once across all five passes.
            Assert.Equal(new[] { new Uri("https://wiki.example/") }, launcher.Launched);
            Assert.Empty(center.GetPendingConsumerActions());
        }

        [Fact]
        public void AppWithAReasonRemedyOpensWhenTheEmpowerInterfaceAnswersTheReason()
        {
            var (center, launcher, logic) = Session();
            var empower = new EmpowerIncomingContractLogic(new EmpowerActionCenter(center));
            // Connected, so the prompt appears in the connected view.
            center.ConnectionStatus = ConnectionStatus.Connected;

            center.TriggerApp("wiki");
            logic.Process();
            // The app stays closed until the reason is answered.
            Assert.Empty(launcher.Launched);
            var prompt = (LiveRemedyActionContract) Assert.Single(((ConnectedViewContract) empower.GetView()).Prompts);
            Assert.Equal(("reason", "Why?"), (prompt.Type, prompt.Message));

            new EmpowerRpcService(empower).respondReason(prompt.Id, "work");
            logic.Process();
            Assert.Equal(new[] { new Uri("https://wiki.example/") }, launcher.Launched);
        }

        [Fact]
        public void EmpowerListsTheAppsAsTheyArriveAndOpensAListedOne()
        {
            using var host = new LiveApps.Host();
            using var ui = host.Connect("empower");
            var source = new ClientAppSource();
            var launcher = new RecordingLauncher();
            var logic = new ClientAppLogic(host.ActionCenter, source, new UserActionLifeCycleLogic(host.ActionCenter, null, null), launcher);
            host.ActionCenter.ConnectionStatus = ConnectionStatus.Connected;
            // Lists each app as "id name status"; the result is empty when the view has no apps.
            string Listed(JToken view) => string.Join(", ", view["apps"]?.Select(app => $"{app["id"]} {app["displayName"]} {app["status"]}") ?? new string[0]);
            var crm = "{'crm': {'displayName': 'CRM', 'status': 'allowed', 'appData': {'url': 'https://crm.example/'}}}";
            // The second list replaces the first completely; wiki and mail must disappear.
            foreach (var (apps, listed) in new[] { (Apps, "wiki Wiki remedy, mail Mail blocked, crm CRM remedy"), (crm, "crm CRM allowed") })
            {
                source.ClientApps = ClientAppParser.Parse(new AppsContract { Apps = JObject.Parse(apps).ToObject<Dictionary<string, AppContract>>() });
                logic.Process();
                ui.Next(view => Listed(view) == listed);
            }

            // Only an app in the current list can be opened.
            ui.Call<JObject>("appTriggered", new { id = "crm" });
            Assert.Equal(new[] { new Uri("https://crm.example/") }, launcher.Launched);
        }

        [Fact]
        public void AppOpensWithTheUrlTheGatewayGave()
        {
            RecordingUrlOpener.Install();
            // The shell launcher passes the gateway's URL on unchanged, custom scheme included.
            var (center, _, _) = Session("{'crm': {'status': 'allowed', 'appData': {'url': 'crm://open'}}}", new ShellAppLauncher());

            center.TriggerApp("crm");

            // The launch completes asynchronously; the check waits up to 5 s.
            Assert.True(SpinWait.SpinUntil(() => RecordingUrlOpener.Opened("crm:").Any(), 5000));
            Assert.Equal(new[] { "crm://open" }, RecordingUrlOpener.Opened("crm:"));
        }

        [Theory]
        [InlineData("mail")]
        [InlineData("crm")]
        public void BlockedAppOrOneWithAMessageRemedyIsNotOpened(string appId)
        {
            var (center, launcher, logic) = Session();

            center.TriggerApp(appId);
            AnswerAndPass(center, logic);

            Assert.Empty(launcher.Launched);
        }

        [Fact]
        public void UnknownAppIsRefusedAndCancelEndsTheInteraction()
        {
            var (center, launcher, logic) = Session();

            // An unknown id throws and starts no interaction.
            Assert.Throws<MissingIdException>(() => center.TriggerApp("none"));

            center.TriggerApp("wiki");
            // Cancelling leaves no pending actions, and later passes don't open the app.
            center.CancelApp();
            AnswerAndPass(center, logic);
            Assert.Empty(launcher.Launched);
            Assert.Empty(center.GetPendingConsumerActions());
        }

        /// <summary>
        /// The cases are an unknown status, a URL that isn't a URI, and a reason remedy without its
        /// params.
        /// </summary>
        [Theory]
        [InlineData("{'a': {'status': 'unknown', 'appData': {'url': 'https://a/'}}}")]
        [InlineData("{'a': {'status': 'allowed', 'appData': {'url': 'not a url'}}}")]
        [InlineData("{'a': {'status': 'remedy', 'appData': {'url': 'https://a/'}, 'remedies': [{'method': 'on_reason', 'active': true}]}}")]
        public void AppListThatCannotBeLaunchedOrRemediedIsRefused(string apps)
        {
            var contract = new AppsContract { Apps = JObject.Parse(apps).ToObject<Dictionary<string, AppContract>>() };
            Assert.Throws<InvalidDataException>(() => ClientAppParser.Parse(contract));
        }
    }
}
