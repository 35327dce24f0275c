using System.Collections.Generic;
using System.Text;
using Shared.Base.Stream.Interfaces;

namespace Shared.Base.Stream
{
    /// <summary>
    /// Turns a byte stream into text messages: each message is one UTF-8 line ended by "\n".
    /// A message must not contain a newline itself; sending is not synchronised here.
    /// </summary>
    public class TextLineStreamToMessageCommunication : ITextMessageCommunication
    {
        private const byte NewLine = (byte) '\n';

        private readonly ICommunication _communication;
        private readonly List<byte> _received = new List<byte>();

        public TextLineStreamToMessageCommunication(ICommunication communication)
        {
            _communication = communication;
        }

        public void Send(string message)
        {
            _communication.Send(Encoding.UTF8.GetBytes(message + "\n"));
        }

        /// <summary>
        /// Reads until a whole line is buffered; bytes after it stay for the next call.
        /// </summary>
        public string Read()
        {
            while (true)
            {
                var end = _received.IndexOf(NewLine);
                if (end >= 0)
                {
                    var line = Encoding.UTF8.GetString(_received.GetRange(0, end).ToArray());
                    _received.RemoveRange(0, end + 1);
                    return line;
                }

                _received.AddRange(_communication.Read());
            }
        }

        public void Dispose()
        {
            _communication.Dispose();
        }
    }
}
