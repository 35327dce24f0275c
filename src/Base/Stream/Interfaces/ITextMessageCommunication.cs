using System;

namespace Shared.Base.Stream.Interfaces
{
    /// <summary>
    /// A channel of whole text messages. Read blocks until a message arrives and throws
    /// IOException when the connection is lost.
    /// </summary>
    public interface ITextMessageCommunication : IDisposable
    {
        void Send(string message);
        string Read();
    }
}
