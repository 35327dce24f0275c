using System.IO;
using Shared.Utility.Json;

namespace Shared.Client.App.Configuration
{
    /// <summary>
    /// Reads and writes one JSON file of the settings folder. A missing file reads as a new,
    /// empty object; a file that is not valid JSON throws FormatException.
    /// </summary>
    internal class JsonSettingsFile<T> where T : new()
    {
        private readonly string _folder;
        private readonly string _path;

        public JsonSettingsFile(string folder, string fileName)
        {
            _folder = folder;
            _path = Path.Combine(folder, fileName);
        }

        public T Read()
        {
            if (!File.Exists(_path))
            {
                return new T();
            }

            return Serializer.ToObject<T>(File.ReadAllText(_path)) ?? new T();
        }

        public void Write(T data)
        {
            Directory.CreateDirectory(_folder);
            File.WriteAllText(_path, Serializer.ToJson(data));
        }

        public void Delete()
        {
            File.Delete(_path);
        }
    }
}
