using System;
using Shared.Communication.Rest.Server;
using Shared.Communication.Rest.Server.Factory.Interfaces;
using Shared.Http;
using Shared.Http.Header;
using Xunit;

namespace Shared.Tests.Http
{
    /// <summary>
    /// The test class is its own service, so it can record the contract the executor hands over.
    /// </summary>
    public class JsonRestServerExecutorTests : IRestServerService
    {
        /// <summary>
        /// This is a non-null marker, so "never called" can be told apart from "called with a null
        /// contract".
        /// </summary>
        private object _contract = "not called";

        public Type ContractType(HttpRequest request) => typeof(ItemContract);

        public HttpResponse Execute(HttpRequest request, object contract)
        {
            _contract = contract;
            return LoopbackServer.Respond(200, "OK", "{}");
        }

        private HttpResponse Post(string contentType, string body)
        {
            var headers = new HttpHeaderDictionary();
            if (contentType != null)
            {
                headers.Add("Content-Type", contentType);
            }

            return new JsonRestServerExecutor(this).Execute(new HttpRequest(HttpMethod.Post, new HttpUri("/items/"), headers, body));
        }

        [Theory]
        [InlineData("application/json; charset=utf-8")]
        [InlineData("application/json;charset=utf-8")]
        [InlineData("application/json")]
        public void AJsonBodyReachesTheServiceAsItsContract(string contentType)
        {
            var response = Post(contentType, "{\"name\":\"a\",\"count\":3}");

            Assert.Equal(200, response.Code.Code);
            var item = Assert.IsType<ItemContract>(_contract);
            Assert.Equal("a", item.Name);
            Assert.Equal(3, item.Count);
        }

        /// <summary>
        /// Each refused type differs from an accepted one only by its charset, a space before the
        /// semicolon, its case, or by being absent.
        /// </summary>
        [Theory]
        [InlineData("text/plain")]
        [InlineData("application/json; charset=iso-8859-1")]
        [InlineData("application/json ; charset=utf-8")]
        [InlineData("Application/JSON")]
        [InlineData(null)]
        public void ABodyOfAnotherContentTypeIsRefused(string contentType)
        {
            var response = Post(contentType, "{\"name\":\"a\"}");

            Assert.Equal(415, response.Code.Code);
            Assert.Equal("not called", _contract);
        }

        [Fact]
        public void ARequestWithoutBodyReachesTheServiceWithoutContract()
        {
            // An empty body needs no content type, unlike a body sent without one, which is
            // refused.
            var response = Post(null, string.Empty);

            Assert.Equal(200, response.Code.Code);
            Assert.Null(_contract);
        }
    }
}
