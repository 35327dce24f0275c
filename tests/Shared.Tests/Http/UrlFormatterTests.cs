using System;
using System.Buffers.Text;
using System.Reflection;
using System.Text;
using Shared.Client.App.Interfaces;
using Shared.Client.Spa;
using Shared.Client.Url;
using Xunit;

namespace Shared.Tests.Http
{
    public class UrlFormatterTests
    {
        [Theory]
        [InlineData("controller.example.com", "https://controller.example.com/", "")]
        [InlineData(" HTTPS://Controller.Example.com:443/abc/ ", "https://controller.example.com/", "abc")]
        [InlineData("http://10.0.0.1:8080/cfg", "http://10.0.0.1:8080/", "cfg")]
        [InlineData("[::1]:8443", "https://[::1]:8443/", "")]
        [InlineData("::1", null, null)]
        [InlineData("ftp://controller.example.com", null, null)]
        [InlineData("", null, null)]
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
            var config = Base64Url.EncodeToString(Encoding.UTF8.GetBytes(json));
            var typed = $"ctrl.example.com/{config}";

            var url = UrlFormatter.NormalizedControllerUrl(typed, out var urlConfig);
            var parsed = UrlFormatter.ParseUrlConfig(urlConfig);

            Assert.Equal("abcdefgh", parsed.Spa.Key);
            Assert.Equal("ctrl", parsed.Spa.Name);
            Assert.Equal("AB12", parsed.CaFingerprint);
            Assert.Equal("local", parsed.IdentityProviderName);
            Assert.Equal("ctrl.example.com", UrlFormatter.UserifyControllerUrl(url));
            Assert.Equal(typed, UrlFormatter.UserifyControllerUrl("https://" + typed));
            Assert.Equal(config, UrlFormatter.GetUrlConfig(new Uri("https://" + typed)));
            // The key hint shown in place of a stored config is no config.
            Assert.Null(UrlFormatter.ParseUrlConfig(UrlFormatter.GetLeftSpaPart(parsed.Spa.Key) + "..."));
        }

        [Fact]
        public void AStoredSpaConfigParsesBackButAUrlConfigDoesNot()
        {
            var storage = DispatchProxy.Create<ISecureStorage, SpaRecorder>();
            var spa = new SpaConfig { Name = "ctrl", Key = "abcdefgh" };

            SpaUtil.StoreSpa(storage, spa);
            var stored = ((SpaRecorder)(object)storage).Stored;
            var oldStyle = Base64Url.EncodeToString(Encoding.UTF8.GetBytes("{\"spa\":{\"name\":\"ctrl\",\"key\":\"abcdefgh\"}}"));

            Assert.Equal("abcdefgh", SpaUtil.ParseSpa(stored).Key);
            Assert.Null(SpaUtil.ParseSpa(oldStyle));
            Assert.Equal("abcdefgh", UrlFormatter.ParseUrlConfig(oldStyle).Spa.Key);
        }

        public class SpaRecorder : DispatchProxy
        {
            public string Stored { get; private set; }

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                Assert.Equal(nameof(ISecureStorage.StoreSpaConfig), targetMethod.Name);
                Stored = (string)args[0];
                return null;
            }
        }
    }
}
