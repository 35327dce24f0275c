using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Shared.Base.Stream;
using Shared.Client.App;
using Shared.Client.App.Connection;
using Shared.Client.App.Connection.LiveApps.Legacy;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Communication.JsonRpc;
using Shared.Communication.Rpc;
using Shared.Communication.SimpleSync;
using Shared.Openssl;
using Shared.Openssl.Server;
using Xunit;

namespace Shared.Tests.LiveApps
{
    /// <summary>
    /// The service side as the start program joins it: a loopback listener hands each connection
    /// to a LiveAppHandler over the real ActionCenter, which answers ready the way the business
    /// logic does, by sending its whole state.
    /// </summary>
    internal sealed class Host : IDisposable
    {
        /// <summary>
        /// The service-side ActionCenter that every connection's live app is built over; tests
        /// drive state on it directly.
        /// </summary>
        public readonly ActionCenter ActionCenter = new ActionCenter(ClientType.Service) {AppSettings = new AppSettings {Profile = new ClientProfile()}};
        /// <summary>
        /// One entry per accepted connection, in arrival order, so a test can see whether the
        /// handler made a live app for it.
        /// </summary>
        public readonly BlockingCollection<object> Created = new BlockingCollection<object>();
        public readonly LiveAppHandler Handler;
        public readonly int Port;
        private readonly TcpSocketListener _listener;

        public Host(bool quitOnConnectionLost = false, bool useLimitedRpc = false)
        {
            // This stands in for the business logic. Without it, an interface that sends ready
            // gets no pushed state, and Next times out.
            ActionCenter.OnReady += _ => ActionCenter.SendCurrentState();
            Handler = new LiveAppHandler(ActionCenter, quitOnConnectionLost, useLimitedRpc);
            // Binding to port 0 lets the system pick a free port. The probe is stopped so that
            // TcpSocketListener can bind the same number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();
            _listener = new TcpSocketListener(Port, "ui", false);
            // A null from CreateLiveApp means no live app was made. The string "none" is recorded
            // in its place so tests can compare against it.
            _listener.OnConnectionOpen += c => Created.Add(Handler.CreateLiveApp(new TextLineStreamToMessageCommunication(c)) ?? (object) "none");
            _listener.Start();
        }

        public Ui Connect(string ui = null)
        {
            var peer = new Ui(Port);
            // A null ui sends ready with null parameters, which gives the legacy interface;
            // "empower" gives the Empower one. The call is bounded so that a missing answer fails
            // within Wait.
            LiveAppTests.Bounded(() => peer.Worker.RequestWithObject<object>("ready", ui == null ? null : new {ui}));
            return peer;
        }

        public void Dispose()
        {
            Handler.Dispose();
            _listener.Dispose();
        }
    }

    /// <summary>
    /// An interface: it answers the service's pushes through SimpleSyncRpc and keeps their data.
    /// </summary>
    internal sealed class Ui : IDisposable
    {
        public readonly BlockingCollection<JContainer> Saves = new BlockingCollection<JContainer>();
        /// <summary>
        /// While reset, a pushed state that holds a task is kept unanswered.
        /// </summary>
        public readonly ManualResetEventSlim TaskPushesAnswered = new ManualResetEventSlim(true);
        public readonly JsonRpcWorker Worker;

        public Ui(int port)
        {
            var socket = new SocketCommunication(new Uri($"tcp://127.0.0.1:{port}"), 5, "ui");
            socket.Connect();
            var service = new SimpleSyncRpc
            {
                OnSave = data =>
                {
                    Saves.Add(data);
                    // The push is recorded before blocking, so Next still sees it while its answer
                    // is held back. Blocking here keeps the service's push under way.
                    if (data["tasks"]?.HasValues == true) TaskPushesAnswered.Wait();
                },
                OnEvent = () => { }
            };
            Worker = new JsonRpcWorker(service, new TextLineStreamToMessageCommunication(socket), "ui", true);
            Worker.Start();
        }

        /// <summary>
        /// The next pushed state that matches.
        /// </summary>
        public JToken Next(Func<JToken, bool> match)
        {
            // Pushes that don't match are dropped for good. Each take may wait the full Wait, so a
            // steady stream of non-matching pushes can keep this looping past Wait.
            while (Saves.TryTake(out var data, LiveAppTests.Wait))
            {
                if (match(data))
                {
                    return data;
                }
            }

            throw new TimeoutException("no matching push");
        }

        public T Call<T>(string method, object parameters = null) => LiveAppTests.Bounded(() => Worker.RequestWithObject<T>(method, parameters));

        /// <summary>
        /// Returns the JSON-RPC error code. The test fails if the call succeeds instead.
        /// </summary>
        public long Refused(string method, object parameters = null) => Assert.Throws<RpcException>(() => Call<object>(method, parameters)).RpcError.Code;

        public void Dispose() => Worker.Dispose();
    }

    public class LiveAppTests
    {
        public const int Wait = 5000;

        /// <summary>
        /// Runs the call on the pool and fails if it doesn't finish within Wait. GetResult rethrows
        /// the call's own exception unwrapped, which is what Refused relies on to catch
        /// RpcException.
        /// </summary>
        public static T Bounded<T>(Func<T> call)
        {
            var task = Task.Run(call);
            Assert.True(Task.WhenAny(task, Task.Delay(Wait)).Result == task, "no answer in time");
            return task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Polls every 20 ms and fails with the given text once Wait has passed.
        /// </summary>
        private static void Eventually(Func<bool> condition, string what)
        {
            var until = DateTime.UtcNow.AddMilliseconds(Wait);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < until, what);
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void LegacyUiGetsStatePushedAndAnswersAPendingTask()
        {
            using (var host = new Host())
            using (var ui = new Ui(host.Port))
            {
                // The connection has not sent ready yet; ready goes through the legacy sender
                // instead of Host.Connect.
                var sender = new ClientLiveSender(ui.Worker);
                Bounded(() =>
                {
                    sender.Ready();
                    return true;
                });
                // Nothing is signed in, so the first status pushed is "notconnected".
                Assert.Equal("notconnected", (string) ui.Next(d => d["status"] != null)["status"]);

                var action = new CredentialsLoginAction();
                var submitted = new ManualResetEventSlim();
                action.OnUserInput += submitted.Set;
                host.ActionCenter.RequestNewInput(action);
                var task = ui.Next(d => ((JArray) d["tasks"]).Count == 1)["tasks"][0];
                Assert.Equal("credentials", (string) task["type"]);

                Bounded(() =>
                {
                    // The task id from the push is what ties this answer to the pending action.
                    sender.SetTaskResult((string) task["id"], new {username = "ann", password = "secret"});
                    return true;
                });
                Assert.True(submitted.Wait(Wait));
                Assert.Equal("ann", action.Username);
                Assert.Equal("secret", action.Password);
            }
        }

        [Fact]
        public void LegacyUiGetsOnlyTheTasksItHasAFormFor()
        {
            using (var host = new Host())
            using (var ui = host.Connect())
            {
                // SetDisplayNameAction has no legacy form, so only the credentials task should
                // appear.
                host.ActionCenter.RequestNewInput(new SetDisplayNameAction());
                host.ActionCenter.RequestNewInput(new CredentialsLoginAction());
                var tasks = (JArray) ui.Call<JObject>("getStatus")["tasks"];
                Assert.Equal("credentials", (string) Assert.Single(tasks)["type"]);
            }
        }

        [Fact]
        public void AStatusCallWaitsForAPushUnderWayAndGivesTheTaskTheSameId()
        {
            using (var host = new Host())
            using (var ui = host.Connect())
            {
                // From here on, a pushed state that holds a task stays unanswered until Set.
                ui.TaskPushesAnswered.Reset();
                // Requested off the test thread, so a call that waits on the unanswered push
                // cannot stall the test.
                Task.Factory.StartNew(() => host.ActionCenter.RequestNewInput(new CredentialsLoginAction()), TaskCreationOptions.LongRunning);
                var pushed = ui.Next(d => ((JArray) d["tasks"]).Count == 1)["tasks"][0];
                var status = ui.Worker.RequestWithObjectTask<JObject>("getStatus", null);
                // Still unfinished after 500 ms shows that getStatus waited for the push under
                // way.
                Assert.False(status.Wait(500), "the status was built while a push was under way");

                ui.TaskPushesAnswered.Set();
                Assert.True(status.Wait(Wait));
                // The status built after the push gives the task the same id the push did.
                Assert.Equal((string) pushed["id"], (string) status.Result["tasks"][0]["id"]);
            }
        }

        [Fact]
        public void EmpowerUiGetsItsViewAndAnswersTheDisplayNameStep()
        {
            using (var host = new Host())
            using (var ui = host.Connect("empower"))
            {
                Assert.Equal("login", (string) ui.Next(d => d["view"] != null)["view"]);

                var step = new SetDisplayNameAction();
                // Stands in for the business logic: the answered step is removed and the status
                // turns Connected, which the view reports.
                step.OnUserInput += () =>
                {
                    host.ActionCenter.RemoveRequest(step, false);
                    host.ActionCenter.ConnectionStatus = ConnectionStatus.Connected;
                };
                host.ActionCenter.RequestNewInput(step);
                // Matches only pushes whose step is a string, skipping ones where it is absent or
                // null.
                Assert.Equal("displayName", (string) ui.Next(d => d["step"]?.Type == JTokenType.String)["step"]);

                var view = ui.Call<JObject>("setDisplayName", new {name = "Ann"});
                Assert.Equal("Ann", step.DisplayName);
                Assert.Equal("connected", (string) view["view"]);
                // After the step is removed, a second answer fails with the JSON-RPC internal
                // error code.
                Assert.Equal(-32603, ui.Refused("setDisplayName", new {name = "Bo"}));
            }
        }

        [Fact]
        public void OnlyOneConnectionIsMainAndLosingItShutsTheServiceDown()
        {
            var shutdowns = 0;
            var locales = new BlockingCollection<string>();
            using (var host = new Host(quitOnConnectionLost: true))
            {
                host.ActionCenter.OnShutdown += () => Interlocked.Increment(ref shutdowns);
                host.ActionCenter.OnLocaleInvoked += locales.Add;
                var main = host.Connect();
                var second = host.Connect();

                // Only the first connection is main. A main-only call from another connection
                // fails with -32000.
                Assert.Equal(-32000, second.Refused("setLocale", new {locale = "de"}));
                second.Dispose();
                main.Call<object>("setLocale", new {locale = "fr"});
                Assert.True(locales.TryTake(out var locale, Wait));
                Assert.Equal("fr", locale);
                // Closing a connection that isn't main does not shut the service down.
                Assert.Equal(0, shutdowns);

                main.Dispose();
                Eventually(() => shutdowns == 1, "losing the main connection did not shut down");

                // Once the main connection is lost, the slot is free and the next connection
                // becomes main.
                using (var next = host.Connect())
                {
                    next.Call<object>("setLocale", new {locale = "it"});
                }
            }
        }

        [Fact]
        public void AHandshakeThatFailsFreesTheMainSlot()
        {
            using (var host = new Host())
            {
                // This connection closes without sending ready, so no live app is made and the
                // main slot must stay free.
                new Ui(host.Port).Dispose();
                Assert.True(host.Created.TryTake(out var first, Wait));
                Assert.Equal("none", first);

                using (var ui = host.Connect())
                {
                    ui.Call<object>("setLocale", new {locale = "fr"});
                }
            }
        }

        [Fact]
        public void WithLimitedRpcNoConnectionIsMainAndALostOneIsReleased()
        {
            var shutdowns = 0;
            using (var host = new Host(quitOnConnectionLost: true, useLimitedRpc: true))
            {
                host.ActionCenter.OnShutdown += () => Interlocked.Increment(ref shutdowns);
                var ui = host.Connect();
                // Under limited RPC, the pushed settings mark the interface as limited.
                Assert.True((bool) ui.Next(d => d["settings"] != null)["settings"]["limitedUi"]);
                Assert.Equal(-32000, ui.Refused("shutdown"));
                // A second connection is refused the same way, so no connection holds the main
                // role.
                Assert.Equal(-32000, host.Connect().Refused("wipeData"));

                ui.Dispose();
                // The field-like event is read through its private backing field to count the
                // handlers still subscribed.
                var handlers = typeof(ActionCenter).GetField(nameof(ActionCenter.OnConnectionStatus), BindingFlags.Instance | BindingFlags.NonPublic);
                Eventually(() => (handlers.GetValue(host.ActionCenter) as Delegate)?.GetInvocationList().Length == 1, "a lost connection still hears state changes");
                // No connection is main, so losing one doesn't shut down even with
                // quitOnConnectionLost.
                Assert.Equal(0, shutdowns);
            }
        }

        [Theory]
        [InlineData("\"LoginFailed\"", "Sign-in failed.")]
        [InlineData("\"NoSuchReason\"", null)]
        [InlineData("42", null)]
        public void LogoutShowsTheMessageOfAKnownReasonOnly(string reason, string expected)
        {
            var messages = new BlockingCollection<ErrorMessage>();
            using (var host = new Host())
            using (var ui = host.Connect())
            {
                // A missing message is recorded with a null text, so the unknown-reason cases
                // compare to null.
                host.ActionCenter.OnLogout += (removeCredentials, message) => messages.Add(message ?? new ErrorMessage(null));
                // The reason is spliced in as raw JSON, so string cases carry their own quotes and
                // 42 arrives as a number.
                ui.Call<object>("logout", JObject.Parse($"{{\"reason\":{reason}}}"));
                Assert.True(messages.TryTake(out var message, Wait));
                Assert.Equal(expected, message.Message);
            }
        }
    }
}
