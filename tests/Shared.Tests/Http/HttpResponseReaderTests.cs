using System;
using System.Text;
using Shared.Http;
using Xunit;

namespace Shared.Tests.Http
{
    public class HttpResponseReaderTests
    {
        private static byte[] Bytes(string text) => Encoding.UTF8.GetBytes(text);

        [Fact]
        public void ABodyIsCompleteAtItsContentLengthInBytes()
        {
            var reader = new HttpResponseReader();

            Assert.Null(reader.FeedData(Bytes("HTTP/1.1 200 OK\r\nContent-Length: 13\r\n")));
            Assert.Null(reader.FeedData(Bytes("\r\n{\"name\":\"")));
            var response = reader.FeedData(Bytes("ü\"}"));

            Assert.Equal(200, response.Code.Code);
            Assert.Equal("OK", response.CodeText);
            Assert.Equal("{\"name\":\"ü\"}", response.Body);
        }

        [Fact]
        public void ASwitchingProtocolsAnswerIsReturnedWithItsHead()
        {
            var reader = new HttpResponseReader();

            var response = reader.FeedData(Bytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nContent-Length: 10\r\n\r\n"));

            Assert.Equal(101, response.Code.Code);
            Assert.Equal("websocket", response.Headers.Get("upgrade"));
            Assert.Equal(string.Empty, response.Body);
        }

        [Fact]
        public void CleanUpDropsWhatWasFedBefore()
        {
            var reader = new HttpResponseReader();
            reader.FeedData(Bytes("HTTP/1.1 500 Err"));

            reader.CleanUp();
            var response = reader.FeedData(Bytes("HTTP/1.1 204 No Content\r\n\r\n"));

            Assert.Equal(204, response.Code.Code);
        }

        [Theory]
        [InlineData("SSH-2.0-OpenSSH_9.2\r\n\r\n")]
        [InlineData("HTTP/1.1 200 OK\r\nContent-Length: many\r\n\r\n")]
        public void AnAnswerThatIsNotHttpRaisesFormatException(string answer)
        {
            Assert.Throws<FormatException>(() => new HttpResponseReader().FeedData(Bytes(answer)));
        }
    }
}
