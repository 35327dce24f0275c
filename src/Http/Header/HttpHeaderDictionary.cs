using System;
using System.Collections.Generic;
using System.Globalization;

namespace Shared.Http.Header
{
    /// <summary>
    /// Header fields in the order they were first added. Names match without regard to case and
    /// one name holds one value: adding a name again replaces its value, so later headers win.
    /// </summary>
    public class HttpHeaderDictionary
    {
        private readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();

        public HttpHeaderDictionary()
        {
        }

        public HttpHeaderDictionary(HttpHeaderDictionary headers)
        {
            _headers.AddRange(headers._headers);
        }

        public IEnumerable<KeyValuePair<string, string>> Headers => _headers;

        public void Add(string name, string value)
        {
            var header = new KeyValuePair<string, string>(name, value);
            var index = IndexOf(name);
            if (index < 0)
            {
                _headers.Add(header);
            }
            else
            {
                _headers[index] = header;
            }
        }

        public void Add(string name, int value)
        {
            Add(name, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Null when the header is absent.
        /// </summary>
        public string Get(string name)
        {
            var index = IndexOf(name);
            return index < 0 ? null : _headers[index].Value;
        }

        private int IndexOf(string name)
        {
            return _headers.FindIndex(header => string.Equals(header.Key, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
