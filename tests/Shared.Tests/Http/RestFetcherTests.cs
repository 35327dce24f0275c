using System;
using System.IO;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Communication.Rpc.Fetcher.Factory;
using Shared.Http;
using Shared.Http.Exceptions;
using Shared.Openssl.Exceptions;
using StandIn.Hosts;
using Xunit;

namespace Shared.Tests.Http
{
    public class RestFetcherTests
    {
        /// <summary>
        /// One authority serves all tests, and its server certificate is reused across them.
        /// </summary>
        private static readonly StandInAuthority Ca = new StandInAuthority();
        private static readonly HttpAcceptHeader V4 = new HttpAcceptHeader { Accept = "application/vnd.torlavio.client-v4+json" };

        private static HttpResponse Items(HttpRequest request, object contract)
        {
            var item = (ItemContract)contract;
            // A POST echoes the name with the count raised by one. Anything else gets a fixed item
            // with count 7.
            return request.Method == HttpMethod.Post
                ? LoopbackServer.Respond(200, "OK", $"{{\"name\":\"{item.Name}\",\"count\":{item.Count + 1}}}")
                : LoopbackServer.Respond(200, "OK", "{\"name\":\"listed\",\"count\":7}");
        }

        private static RestFetcher Connect(string url, string ca)
        {
            var fetcher = new MultiFetcherEndpoint(5).GetFetcher(new ControllerUrl(new Uri(url)), ca, V4);
            Bounded.Run(() =>
            {
                fetcher.Connect();
                return true;
            });
            return fetcher;
        }

        [Fact]
        public void GetsAndPostsJsonOverHttpsToAServerOfTheGivenCa()
        {
            using var server = new LoopbackServer(Ca.ServerCertificate, Items);
            using var fetcher = Connect($"https://localhost:{server.Port}/", Ca.CaCertificatePem);

            // The method prefix is written in lower case here, as "post:" is below. Upper and
            // lower case are both accepted.
            var listed = Bounded.Run(() => fetcher.Fetch<ItemContract, object>("get:/items/", null));
            Assert.Equal(7, listed.Count);

            var posted = Bounded.Run(() =>
                fetcher.Fetch<ItemContract, ItemContract>("POST:/items/", new ItemContract { Name = "a", Count = 1 }));
            Assert.Equal("a", posted.Name);
            // The posted count 1 comes back raised by one.
            Assert.Equal(2, posted.Count);

            // Both requests went over the one kept-alive connection, with the caller's Accept value.
            Assert.Equal(1, server.Connections);
            Assert.Equal("/items/", server.LastRequest.Uri.ToString());
            Assert.Equal(V4.Accept, server.LastRequest.Headers.Get("accept"));
            Assert.Equal($"localhost:{server.Port}", server.LastRequest.Headers.Get("Host"));
        }

        [Theory]
        [InlineData(false, "localhost", typeof(CertificateInvalidException))]
        [InlineData(true, "other.example", typeof(CertificateHostnameNotMatchedException))]
        public void AServerTheCaDoesNotVouchForIsRefused(bool sameCa, string serverName, Type expected)
        {
            // With a different authority the server's certificate does not chain. With the same
            // one only the name differs.
            var ca = sameCa ? Ca : new StandInAuthority();
            using var server = new LoopbackServer(Ca.CreateServerCertificate(serverName), Items);

            // A name mismatch is also a CertificateInvalidException, so both rows pass this check
            // before the exact type is compared.
            var error = Assert.ThrowsAny<CertificateInvalidException>(() => Connect($"https://localhost:{server.Port}/", ca.CaCertificatePem));
            Assert.IsType(expected, error);
        }

        [Fact]
        public void WithoutACaAnyServerIsAccepted()
        {
            using var server = new LoopbackServer(new StandInAuthority().CreateServerCertificate("elsewhere.example"), Items);
            using var fetcher = Connect($"https://127.0.0.1:{server.Port}/", null);

            Assert.Equal(7, Bounded.Run(() => fetcher.Fetch<ItemContract, object>("GET:/items/", null)).Count);
        }

        [Theory]
        [InlineData(404, typeof(HttpNotFoundException))]
        [InlineData(303, typeof(HttpSeeOtherException))]
        [InlineData(418, typeof(HttpResponseException))]
        public void AnErrorStatusArrivesAsItsExceptionWithTheBody(int code, Type expected)
        {
            using var server = new LoopbackServer(Ca.ServerCertificate, (request, contract) =>
            {
                var response = LoopbackServer.Respond(code, "Refused", "{\"message\":\"no such item\"}");
                // Every status gets a Location header, but only the 303 case checks it.
                response.Headers.Add("Location", "https://idp.example/login");
                return response;
            });
            using var fetcher = Connect($"https://localhost:{server.Port}/", Ca.CaCertificatePem);

            var error = Assert.ThrowsAny<HttpException>(() => Bounded.Run(() => fetcher.Fetch<ItemContract, object>("GET:/items/x", null)));
            Assert.IsType(expected, error);
            Assert.Equal(code, error.StatusCode);
            Assert.Equal("{\"message\":\"no such item\"}", error.Body);
            if (error is HttpSeeOtherException seeOther)
            {
                Assert.Equal("https://idp.example/login", seeOther.Location);
            }
        }

        [Fact]
        public void AnHttpUrlIsFetchedOverPlainTcp()
        {
            using var server = new LoopbackServer(null, Items);
            using var fetcher = Connect($"http://127.0.0.1:{server.Port}/", null);

            var posted = Bounded.Run(() =>
                fetcher.Fetch<ItemContract, ItemContract>("post:/items/", new ItemContract { Name = "b", Count = 4 }));
            Assert.Equal(5, posted.Count);
        }

        [Fact]
        public void AConnectionTheServerClosedIsOpenedAgain()
        {
            using var server = new LoopbackServer(Ca.ServerCertificate, Items, closeAfterResponse: true);
            using var fetcher = Connect($"https://localhost:{server.Port}/", Ca.CaCertificatePem);

            Bounded.Run(() => fetcher.Fetch<ItemContract, object>("GET:/items/", null));
            var second = Bounded.Run(() => fetcher.Fetch<ItemContract, object>("GET:/items/", null));

            Assert.Equal(7, second.Count);
            // The server closed after the first response, so the second fetch needed a second
            // connection.
            Assert.Equal(2, server.Connections);
        }

        [Fact]
        public void AnAddressThatRefusesRaisesAnIOExceptionSoTheNextIsTried()
        {
            int port;
            using (var server = new LoopbackServer(Ca.ServerCertificate, Items))
            {
                // Disposing the server closes the port before the connect attempt, so the
                // connection is refused.
                port = server.Port;
            }

            Assert.ThrowsAny<IOException>(() => Connect($"https://localhost:{port}/", Ca.CaCertificatePem));
        }
    }
}
