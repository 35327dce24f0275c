using System;
using System.Buffers.Text;
using System.Text;
using System.Text.RegularExpressions;
using Shared.Utility.Json;

namespace Shared.Client.Url
{
    /// <summary>
    /// Controller URLs as users type them: "[scheme://]host[:port][/config]". The scheme defaults
    /// to https; only http and https are accepted. The config part is a UrlConfig as base64url
    /// JSON.
    /// </summary>
    public static class UrlFormatter
    {
        private const string SchemeSeparator = "://";
        private const int LeftSpaPartLength = 4;
        private static readonly Regex SchemePrefix = new Regex("^[a-zA-Z][a-zA-Z0-9+.-]*://");

        /// <summary>
        /// Returns "scheme://host[:port]/" without the config part, or null when the text is not
        /// an http or https URL. urlConfig gets the config part without its slashes ("" when there
        /// is none; null when the URL is invalid).
        /// </summary>
        public static Uri NormalizedControllerUrl(string text, out string urlConfig)
        {
            urlConfig = null;
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            var trimmed = text.Trim();
            if (!SchemePrefix.IsMatch(trimmed))
            {
                trimmed = Uri.UriSchemeHttps + SchemeSeparator + trimmed;
            }

            // The config part is cut from the text rather than taken from the parsed path, so URI
            // path rules cannot alter it.
            var authorityStart = trimmed.IndexOf(SchemeSeparator, StringComparison.Ordinal) + SchemeSeparator.Length;
            var configStart = trimmed.IndexOf('/', authorityStart);
            var head = configStart < 0 ? trimmed : trimmed.Substring(0, configStart);

            if (!Uri.TryCreate(head, UriKind.Absolute, out var uri) || string.IsNullOrEmpty(uri.Host) ||
                (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp))
            {
                return null;
            }

            urlConfig = configStart < 0 ? string.Empty : trimmed.Substring(configStart).Trim('/');
            return new Uri(uri.GetLeftPart(UriPartial.Authority) + "/");
        }

        public static Uri NormalizedControllerUrl(string text)
        {
            return NormalizedControllerUrl(text, out _);
        }

        /// <summary>
        /// The form shown to users: the https scheme and the trailing slash are left out, a config
        /// part is kept. Null stays null.
        /// </summary>
        public static string UserifyControllerUrl(Uri url)
        {
            if (url == null)
            {
                return null;
            }

            var text = url.Scheme == Uri.UriSchemeHttps ? url.Authority : url.GetLeftPart(UriPartial.Authority);
            return AppendConfig(text, GetUrlConfig(url));
        }

        /// <summary>
        /// Text that is not a controller URL is returned unchanged.
        /// </summary>
        public static string UserifyControllerUrl(string text)
        {
            var url = NormalizedControllerUrl(text, out var urlConfig);
            return url == null ? text : AppendConfig(UserifyControllerUrl(url), urlConfig);
        }

        /// <summary>
        /// The config part of a URL's path, "" when it has none, null for a null URL.
        /// </summary>
        public static string GetUrlConfig(Uri url)
        {
            return url?.AbsolutePath.Trim('/');
        }

        /// <summary>
        /// Null when the text is empty or not a base64url JSON UrlConfig.
        /// </summary>
        public static UrlConfig ParseUrlConfig(string urlConfig)
        {
            if (string.IsNullOrEmpty(urlConfig))
            {
                return null;
            }

            try
            {
                var json = Encoding.UTF8.GetString(Base64Url.DecodeFromChars(urlConfig));
                return Serializer.ToObject<UrlConfig>(json);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// The first characters of an SPA key, shown as a hint instead of the whole key.
        /// </summary>
        public static string GetLeftSpaPart(string key)
        {
            if (key == null)
            {
                return string.Empty;
            }

            return key.Length <= LeftSpaPartLength ? key : key.Substring(0, LeftSpaPartLength);
        }

        private static string AppendConfig(string text, string urlConfig)
        {
            return string.IsNullOrEmpty(urlConfig) ? text : text + "/" + urlConfig;
        }
    }
}
