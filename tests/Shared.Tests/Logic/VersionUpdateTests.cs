using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Shared.Client.App;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;
using Shared.Client.App.Interfaces;
using Shared.Client.Factories;
using Shared.Client.Logic.Components.AutoUpdate;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Xunit;

namespace Shared.Tests.Logic
{
    public class VersionUpdateTests
    {
        /// <summary>
        /// Replaces the real install step with a counter, so the test can check that installing
        /// starts exactly once and only after the update is confirmed.
        /// </summary>
        private class Installer : VersionUpdateLogic
        {
            public Installer(ISettingsManager settings, IActionCenterProvider center, string dir) : base(settings, center, dir)
            {
            }

            public int Started;

            public override bool StartUpdating()
            {
                // Interlocked keeps the count exact if calls come from a thread other than the
                // test's.
                Interlocked.Increment(ref Started);
                return true;
            }
        }

        /// <summary>
        /// Serves the body for any path that ends in ".pkg" and 404 otherwise, one connection at a time.
        /// </summary>
        private static string Serve(byte[] body)
        {
            // Port 0 lets the system pick a free port. The returned URL uses the port that was
            // actually bound.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                // Connections are served one after another for as long as the test process runs.
                while (true)
                {
                    using var client = listener.AcceptTcpClient();
                    using var stream = client.GetStream();
                    var line = new StreamReader(stream).ReadLine() ?? "";
                    // Only the request line is read. The trailing space means the path must end in
                    // ".pkg", as in "GET /files/client-2.0.pkg HTTP/1.1".
                    var found = line.Contains(".pkg ");
                    // With an exact Content-Length and "Connection: close", the client knows where
                    // the body ends, and each connection is closed once it has been answered.
                    var head = $"HTTP/1.1 {(found ? "200 OK" : "404 Not Found")}\r\nContent-Length: {(found ? body.Length : 0)}\r\nConnection: close\r\n\r\n";
                    stream.Write(Encoding.ASCII.GetBytes(head));
                    if (found)
                    {
                        stream.Write(body);
                    }
                }
            });
            return $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/files/";
        }

        private static NewClientUpdateAction Pending(ActionCenter center, string state) =>
            center.GetPendingConsumerActions().OfType<NewClientUpdateAction>().SingleOrDefault(a => a.UpdateState == state);

        [Fact]
        public void InstallerIsDownloadedShownAndInstalledOnceAfterConfirm()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var settings = new SettingsFolderFactory(folder).CreateAppConfiguration(false, new NullPlatformTools()).SettingsManager;
            var center = new ActionCenter(ClientType.Headless);
            var installer = new Installer(settings, center, Path.Combine(folder, "updates"));
            var url = Serve(new byte[] { 1, 2, 3 });

            // A URL that cannot be fetched leaves no file and does not block the next one.
            Assert.ThrowsAny<Exception>(() => installer.TriggerVersionUpdate("not a url"));
            installer.TriggerVersionUpdate(url + "missing");
            // The expected file is named after the last segment of the URL.
            var file = Path.Combine(folder, "updates", "client-2.0.pkg");
            // A URL given during a download is dropped, so it is given until its download starts.
            Assert.True(SpinWait.SpinUntil(() =>
            {
                if (!File.Exists(file))
                {
                    installer.TriggerVersionUpdate(url + "client-2.0.pkg");
                }

                return Pending(center, "informed") != null;
            }, 10000));
            var informed = Pending(center, "informed");
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(file));
            Assert.False(File.Exists(Path.Combine(folder, "updates", "missing")));
            Assert.True(installer.HasPendingVersionUpdate());

            informed.SubmitResponse(new LiveNewClientUpdateContract());
            Assert.Equal("confirmed", informed.UpdateState);
            // Gives the asynchronous start time to run, and any second start time to show up
            // before the count is checked.
            Thread.Sleep(3000);
            Assert.Equal(1, installer.Started);
        }

        [Fact]
        public void LinkOnlyUpdateShowsOneLinkAgainOnConfirm()
        {
            var center = new ActionCenter(ClientType.Headless);
            var pending = false;
            center.OnPendingUpdateChanged += () => pending = true;
            var logic = new LinkOnlyVersionUpdateLogic(center);

            logic.TriggerVersionUpdate("https://example/client.pkg");
            logic.ConfirmVersionUpdate();

            var shown = Pending(center, "show-link");
            Assert.Equal("https://example/client.pkg", shown.UpdateLink);
            Assert.True(pending && logic.HasPendingVersionUpdate());
            shown.Cancel();
            Assert.Empty(center.GetPendingConsumerActions());
        }
    }
}
