/*
 * Wraps Newtonsoft.Json. The static constructor runs before any Serializer member is first used
 * and sets JsonConvert's global default settings to UTC with a millisecond timestamp format. Those
 * defaults then apply to every JsonConvert call in the process, not only calls made through this
 * class.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Shared.Utility.Json
{
    public static class Serializer
    {
        static Serializer()
        {
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings
            {
                DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                DateFormatString = "yyyy-MM-ddTHH:mm:ss.fffZ"
            };
        }

        public static string ToJson(object data)
        {
            return JsonConvert.SerializeObject(data);
        }

        public static T ToObject<T>(string jsonString)
        {
            try
            {
                // Replace makes the deserializer build new objects and collections rather than
                // adding to ones a constructor already created. For example, a list prefilled by
                // its constructor is swapped out, not appended to.
                var settings = new JsonSerializerSettings {ObjectCreationHandling = ObjectCreationHandling.Replace};
                return JsonConvert.DeserializeObject<T>(jsonString, settings);
            }
            catch (JsonException e)
            {
                // Any Json.NET parse error becomes a FormatException whose message includes the
                // input text.
                throw new FormatException($"Json not formatted correctly '{jsonString}'", e);
            }
        }

        public static object ToObjectFromType(string jsonString, Type type)
        {
            return JsonConvert.DeserializeObject(jsonString, type);
        }

        public static T ToTypeFromObject<T>(JContainer container)
        {
            return container.ToObject<T>();
        }

        /// <summary>
        /// A JArray becomes object[], and any other value is returned unchanged.
        /// </summary>
        public static object SingleOrArrayHack(object s)
        {
            if (s is JArray array)
            {
                return array.ToObject<object[]>();
            }

            return s;
        }

        public static object GetPropertyValue(object s, string propertyName)
        {
            object value = null;
            if (s is JObject container)
            {
                value = container.GetValue(propertyName);
                // Example: if "client_id" is absent, "client-id" is tried.
                if (value == null && propertyName.Contains("_"))
                {
                    var hyphenatedName = propertyName.Replace("_", "-");
                    value = container.GetValue(hyphenatedName);
                }

                // A JValue is unwrapped to its plain .NET value. Objects and arrays stay as
                // tokens, and input that is not a JObject gives null.
                if (value is JValue jValue)
                {
                    value = jValue.Value;
                }
            }

            return value;
        }

        public static List<T> ToArray<T>(string jsonString)
        {
            return JsonConvert.DeserializeObject<List<T>>(jsonString);
        }
    }
}
