using System;
using System.IO;
using Shared.Utility.Json;

namespace Shared.Client.App.Configuration
{
    /// <summary>
    /// One JSON file of the settings folder and its data in memory, read when made. Every change
    /// is written at once; reads and changes are serialized. A missing file reads as a new, empty
    /// object; a file that is not valid JSON throws FormatException.
    /// </summary>
    internal class JsonSettingsFile<T> where T : new()
    {
        private readonly object _lock = new object();
        private readonly string _folder;
        private readonly string _path;
        private T _data;

        public JsonSettingsFile(string folder, string fileName)
        {
            _folder = folder;
            _path = Path.Combine(folder, fileName);
            _data = Load();
        }

        public TResult Read<TResult>(Func<T, TResult> read)
        {
            lock (_lock)
            {
                return read(_data);
            }
        }

        public void Change(Action<T> change)
        {
            lock (_lock)
            {
                change(_data);
                Directory.CreateDirectory(_folder);
                File.WriteAllText(_path, Serializer.ToJson(_data));
            }
        }

        /// <summary>
        /// Reads the file again, for changes made outside this object.
        /// </summary>
        public TResult Reload<TResult>(Func<T, TResult> read)
        {
            lock (_lock)
            {
                _data = Load();
                return read(_data);
            }
        }

        /// <summary>
        /// Forgets the data and deletes the file.
        /// </summary>
        public void Clear()
        {
            lock (_lock)
            {
                _data = new T();
                File.Delete(_path);
            }
        }

        private T Load()
        {
            if (!File.Exists(_path))
            {
                return new T();
            }

            return Serializer.ToObject<T>(File.ReadAllText(_path)) ?? new T();
        }
    }
}
