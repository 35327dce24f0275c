using System;
using System.Buffers.Text;
using System.Text;
using Shared.Client.Url;
using Xunit;

namespace Shared.Tests.Http
{
    public class UrlFormatterTests
    {
        /// <summary>
        /// A bare host gets https and a trailing slash. Blanks are trimmed, scheme and host are
        /// lowercased, the default port 443 is dropped, and the path is split off as config. Any
        /// scheme other than https gives null for both.
        /// </summary>
        [Theory]
        [InlineData("controller.example.com", "https://controller.example.com/", "")]
        [InlineData(" HTTPS://Controller.Example.com:443/abc/ ", "https://controller.example.com/", "abc")]
        [InlineData("ftp://controller.example.com", null, null)]
        public void AControllerUrlIsNormalizedAndItsConfigSplitOff(string text, string expectedUrl, string expectedConfig)
        {
            var url = UrlFormatter.NormalizedControllerUrl(text, out var urlConfig);

            Assert.Equal(expectedUrl, url?.ToString());
            Assert.Equal(expectedConfig, urlConfig);
        }

        [Fact]
        public void AUrlConfigCarriesSpaFingerprintAndProvider()
        {
            var json = "{\"spa\":{\"name\":\"ctrl\",\"key\":\"abcdefgh\"},\"caFingerprint\":\"AB12\",\"identityProvider\":\"local\"}";
            // The config is base64url-encoded JSON, appended to the host as a path.
            var config = Base64Url.EncodeToString(Encoding.UTF8.GetBytes(json));
            var typed = $"ctrl.example.com/{config}";

            var url = UrlFormatter.NormalizedControllerUrl(typed, out var urlConfig);
            var parsed = UrlFormatter.ParseUrlConfig(urlConfig);

            Assert.Equal("abcdefgh", parsed.Spa.Key);
            Assert.Equal("ctrl", parsed.Spa.Name);
            Assert.Equal("AB12", parsed.CaFingerprint);
            Assert.Equal("local", parsed.IdentityProviderName);
            Assert.Equal("ctrl.example.com", UrlFormatter.UserifyControllerUrl(url));
            // Userifying drops the scheme but keeps the config path.
            Assert.Equal(typed, UrlFormatter.UserifyControllerUrl("https://" + typed));
            Assert.Equal(config, UrlFormatter.GetUrlConfig(new Uri("https://" + typed)));
            // The key hint shown in place of a stored config is no config.
            Assert.Null(UrlFormatter.ParseUrlConfig(UrlFormatter.GetLeftSpaPart(parsed.Spa.Key) + "..."));
        }
    }
}
