using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Shared.Base.Stream;
using Shared.Base.Stream.Interfaces;
using Shared.Communication.JsonRpc;
using Shared.Communication.JsonRpc.Interfaces;
using Shared.Communication.Rpc;
using Shared.Openssl;
using Shared.Openssl.Server;
using Shared.Service;
using Shared.Service.Interfaces;
using Xunit;

namespace Shared.Tests.Communication
{
    public class TestRpcService : IJsonRpcService
    {
        public readonly BlockingCollection<string> Errors = new BlockingCollection<string>();
        public bool Wiped;
        public JsonRpcWorker Worker;

        public TestRpcService(int instance = 0)
        {
            Instance = instance;
        }

        public int Instance { get; }

        public long add(long a, long b) => a + b;

        public string greet_user(string name, string greeting = "Hello") => $"{greeting} {name}";

        public void nothing()
        {
        }

        public int instance() => Instance;

        // Calls the other end back while its own call is being served.
        public long ask() => Worker.RequestWithObject<long>("add", new {a = 1, b = 1}) + 1;

        public void fail() => throw new InvalidOperationException("broken");

        [AllowOnlyOnMainConnection]
        public string wipe()
        {
            Wiped = true;
            return "wiped";
        }

        public void on_error(long code, string message) => Errors.Add($"{code}:{message}");
    }

    public class JsonRpcWorkerTests
    {
        private const int Wait = 5000;

        internal static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static ICommunication ConnectTo(int port)
        {
            var client = new SocketCommunication(new Uri($"tcp://127.0.0.1:{port}"), 5, "peer");
            client.Connect();
            return client;
        }

        /// <summary>
        /// Opens one loopback connection through a TcpSocketListener; returns the accepted end.
        /// </summary>
        private static ICommunication Accept(out ICommunication client)
        {
            var port = FreePort();
            var accepted = new TaskCompletionSource<ICommunication>();
            var listener = new TcpSocketListener(port, "test");
            listener.OnConnectionOpen += c => accepted.TrySetResult(c);
            listener.Start();
            client = ConnectTo(port);
            Assert.True(accepted.Task.Wait(Wait), "no connection accepted");
            listener.Dispose();
            return accepted.Task.Result;
        }

        private static T Bounded<T>(Task<T> task)
        {
            Assert.True(Task.WhenAny(task, Task.Delay(Wait)).Result == task, "no answer in time");
            return task.GetAwaiter().GetResult();
        }

        private static string ReadLine(ITextMessageCommunication peer) => Bounded(Task.Run(peer.Read));

        [Fact]
        public void PeerIsCalledBackDuringItsCallAndRefusedMainOnlyMethods()
        {
            var service = new TestRpcService();
            var server = new JsonRpcWorker(service, new TextLineStreamToMessageCommunication(Accept(out var client)), "server", false);
            var peer = new JsonRpcWorker(new TestRpcService(), new TextLineStreamToMessageCommunication(client), "peer", true);
            server.Start();
            peer.Start();
            try
            {
                service.Worker = server;
                Assert.Equal(3L, Bounded(peer.RequestWithObjectTask<long>("ask", null)));

                var refused = Assert.Throws<RpcException>(() => Bounded(peer.RequestWithObjectTask<string>("wipe", null)));
                Assert.Equal(-32000, refused.RpcError.Code);
                Assert.False(service.Wiped);
            }
            finally
            {
                peer.Dispose();
                server.Dispose();
            }
        }

        [Theory]
        [InlineData("{\"jsonrpc\":\"2.0\",\"method\":\"add\",\"params\":{\"a\":2,\"b\":3},\"id\":1}", "{\"jsonrpc\":\"2.0\",\"result\":5,\"id\":1}")]
        [InlineData("{\"jsonrpc\":\"2.0\",\"method\":\"add\",\"params\":[2,3],\"id\":\"x\"}", "{\"jsonrpc\":\"2.0\",\"result\":5,\"id\":\"x\"}")]
        [InlineData("{\"jsonrpc\":\"2.0\",\"method\":\"greet-user\",\"params\":{\"name\":\"Ann\"},\"id\":2}", "{\"jsonrpc\":\"2.0\",\"result\":\"Hello Ann\",\"id\":2}")]
        [InlineData("{\"jsonrpc\":\"2.0\",\"method\":\"nothing\"}\n{\"jsonrpc\":\"2.0\",\"method\":\"nothing\",\"id\":5}", "{\"jsonrpc\":\"2.0\",\"result\":null,\"id\":5}")]
        [InlineData("{\"jsonrpc\":\"2.0\",\"method\":\"fail\",\"id\":6}", "{\"jsonrpc\":\"2.0\",\"error\":{\"code\":-32603,\"message\":\"broken\"},\"id\":6}")]
        [InlineData("{\"jsonrpc\":\"2.0\",\"method\":\"GetType\",\"id\":7}", "{\"jsonrpc\":\"2.0\",\"error\":{\"code\":-32601,\"message\":\"Method 'GetType' not found.\"},\"id\":7}")]
        [InlineData("{\"jsonrpc\":\"2.0\",\"method\":\"add\",\"params\":{\"a\":\"x\"},\"id\":8}", "{\"jsonrpc\":\"2.0\",\"error\":{\"code\":-32602,\"message\":\"Invalid params for 'add'.\"},\"id\":8}")]
        [InlineData("not json", "{\"jsonrpc\":\"2.0\",\"error\":{\"code\":-32700,\"message\":\"Parse error\"},\"id\":null}")]
        public void IncomingCallsAreDispatchedAndAnswered(string sent, string expectedReply)
        {
            var worker = new JsonRpcWorker(new TestRpcService(), new TextLineStreamToMessageCommunication(Accept(out var client)), "server", true);
            worker.Start();
            using (var peer = new TextLineStreamToMessageCommunication(client))
            {
                peer.Send(sent);
                Assert.Equal(expectedReply, ReadLine(peer));
            }

            worker.Dispose();
        }

        [Fact]
        public void RepliesAreMatchedByIdAndErrorsWithoutRequestGoToOnError()
        {
            var service = new TestRpcService();
            var worker = new JsonRpcWorker(service, new TextLineStreamToMessageCommunication(Accept(out var client)), "server", true);
            worker.Start();
            using (var peer = new TextLineStreamToMessageCommunication(client))
            {
                var flag = worker.RequestWithObjectTask<bool>("flag", null);
                var flagId = (int) JObject.Parse(ReadLine(peer))["id"];
                var fails = worker.RequestWithObjectTask<string>("fails", new {x = 1});
                var failsId = (int) JObject.Parse(ReadLine(peer))["id"];

                peer.Send("{\"jsonrpc\":\"2.0\",\"result\":false,\"id\":13377331}");
                peer.Send($"{{\"jsonrpc\":\"2.0\",\"error\":{{\"code\":7,\"message\":\"no\"}},\"id\":{failsId}}}");
                peer.Send($"{{\"jsonrpc\":\"2.0\",\"result\":true,\"id\":{flagId}}}");
                peer.Send("{\"jsonrpc\":\"2.0\",\"error\":{\"code\":3,\"message\":\"loose\"},\"id\":null}");

                Assert.True(Bounded(flag));
                var error = Assert.Throws<RpcException>(() => Bounded(fails));
                Assert.Equal(7, error.RpcError.Code);
                Assert.True(service.Errors.TryTake(out var loose, Wait));
                Assert.Equal("3:loose", loose);
            }

            worker.Dispose();
        }

        private class CountingFactory : IJsonRpcServiceOnConnectionFactory
        {
            public int Created;

            public IJsonRpcService CreateService() => new TestRpcService(Interlocked.Increment(ref Created));
        }

        [Fact]
        public void ServiceListenerServesAServiceFromItsFactoryToEachConnection()
        {
            var port = FreePort();
            var factory = new CountingFactory();
            var listener = new ServiceListener(new TcpServiceServerCommunicationFactory(port), factory);
            listener.Start();
            var peers = Enumerable.Range(0, 2).Select(_ => new TextLineStreamToMessageCommunication(ConnectTo(port))).ToList();
            try
            {
                var instances = peers.Select(peer =>
                {
                    peer.Send("{\"jsonrpc\":\"2.0\",\"method\":\"instance\",\"id\":1}");
                    return (int) JObject.Parse(ReadLine(peer))["result"];
                }).ToList();

                Assert.Equal(new[] {1, 2}, instances.OrderBy(i => i));
                Assert.Equal(2, factory.Created);
            }
            finally
            {
                peers.ForEach(p => p.Dispose());
                listener.Dispose();
            }
        }

        [Fact]
        public void ClosingThePeerEndsPendingRequestsAndWaitForDisconnect()
        {
            var worker = new JsonRpcWorker(new TestRpcService(), new TextLineStreamToMessageCommunication(Accept(out var client)), "server", true);
            var disconnects = 0;
            worker.OnDisconnected += () => Interlocked.Increment(ref disconnects);
            worker.Start();
            var peer = new TextLineStreamToMessageCommunication(client);
            var pending = worker.RequestWithObjectTask<object>("never", null);
            ReadLine(peer);

            peer.Dispose();

            Assert.True(Task.Run(worker.WaitForDisconnect).Wait(Wait), "WaitForDisconnect did not end");
            Assert.Throws<IOException>(() => Bounded(pending));
            Assert.Throws<IOException>(() => worker.RequestWithObject<object>("later"));
            worker.Dispose();
            Assert.Equal(1, disconnects);
        }

        [Fact]
        public void ConnectFailsWhenRefusedAndWhenUnansweredWithinItsTimeout()
        {
            // Nothing listens on a free port, so the connect is refused at once.
            var refused = new SocketCommunication(new Uri($"tcp://127.0.0.1:{FreePort()}"), 5, "refused");
            Assert.IsType<IOException>(Record.Exception(() => refused.Connect()));
            refused.Dispose();

            // A listener whose backlog is full leaves a further connect unanswered.
            using var full = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            full.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            full.Listen(0);
            using var queued = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            queued.Connect(full.LocalEndPoint);
            var unanswered = new SocketCommunication(new Uri($"tcp://127.0.0.1:{((IPEndPoint) full.LocalEndPoint).Port}"), 1, "unanswered");
            Assert.IsType<IOException>(Bounded(Task.Run(() => Record.Exception(() => unanswered.Connect()))));
            unanswered.Dispose();
        }
    }
}
