using System;
using Shared.Client.App.Interfaces;
using Shared.Utility.Json;

namespace Shared.Client.Spa
{
    /// <summary>
    /// The controller's SPA config as kept in secure storage: the JSON of a SpaConfig. Text in
    /// another form (such as an older URL config) does not parse here.
    /// </summary>
    public static class SpaUtil
    {
        /// <summary>
        /// Null when the text is not a stored SPA config with a key.
        /// </summary>
        public static SpaConfig ParseSpa(string stored)
        {
            try
            {
                var spa = Serializer.ToObject<SpaConfig>(stored);
                return string.IsNullOrEmpty(spa?.Key) ? null : spa;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        public static void StoreSpa(ISecureStorage storage, SpaConfig spa)
        {
            storage.StoreSpaConfig(Serializer.ToJson(spa));
        }
    }
}
