using System.Collections.Generic;

namespace Shared.Client.Types
{
    /// <summary>
    /// Maps objects to string ids and back.
    /// </summary>
    public class BiDirectionalDictionary<T>
    {
        private readonly Dictionary<string, T> _objectsById = new Dictionary<string, T>();
        private readonly Dictionary<T, string> _idsByObject = new Dictionary<T, string>();

        public bool GetObjectFromId(string id, out T value)
        {
            // A null id throws from the underlying dictionary rather than returning false.
            return _objectsById.TryGetValue(id, out value);
        }

        public bool GetIdFromObject(T value, out string id)
        {
            return _idsByObject.TryGetValue(value, out id);
        }

        public void AddObject(T value, string id)
        {
            // A reused id or object overwrites only its own entry; the other map keeps the earlier
            // pairing.
            _objectsById[id] = value;
            _idsByObject[value] = id;
        }
    }
}
