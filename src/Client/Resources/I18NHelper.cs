using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Shared.Debug;

namespace Shared.Client.Resources
{
    /// <summary>
    /// Looks up the user-facing texts, kept in English in the embedded resource Strings.json.
    /// </summary>
    public static class I18NHelper
    {
        private static readonly Dictionary<string, string> Texts = LoadTexts();

        /// <summary>
        /// The text for key, or key itself when the resource has no such text.
        /// </summary>
        public static string Localize(string key)
        {
            return TryLocalize(key) ?? key;
        }

        /// <summary>
        /// The text for key, or null when the resource has no such text.
        /// </summary>
        public static string TryLocalize(string key)
        {
            return key != null && Texts.TryGetValue(key, out var text) ? text : null;
        }

        /// <summary>
        /// Sets the culture for texts and formats; an unknown locale leaves it unchanged. Every
        /// culture gets the English texts, the only ones shipped.
        /// </summary>
        public static void SetLanguageFromLocale(string locale)
        {
            try
            {
                CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.GetCultureInfo(locale);
            }
            catch (CultureNotFoundException)
            {
                Log.Warn($"Unknown locale '{locale}'; the language is unchanged.");
            }
        }

        private static Dictionary<string, string> LoadTexts()
        {
            var assembly = typeof(I18NHelper).Assembly;
            using (var stream = assembly.GetManifestResourceStream("Shared.Client.Resources.Strings.json"))
            using (var reader = new StreamReader(stream))
            {
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd());
            }
        }
    }
}
