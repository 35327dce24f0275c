using System;

namespace Shared.Base.Stream.Interfaces
{
    /// <summary>
    /// A connected byte stream. Read returns at least one byte or throws IOException when the
    /// connection is lost.
    /// </summary>
    public interface ICommunication : IDisposable
    {
        void Connect(string ipAddress = null);
        void Send(byte[] data);
        byte[] Read(int extraTimeout = 0);
    }
}
