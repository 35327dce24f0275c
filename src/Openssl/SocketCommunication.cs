/*
 * Implements ICommunication over a plain TCP socket. It either wraps an accepted socket or creates
 * an IPv4 socket that connects to a URL. Connect waits for an asynchronous connect up to the
 * timeout. Send and Read turn socket failures into IOException after disposing, so a failed
 * instance stays unusable. Constructor timeouts are seconds, stored as milliseconds with a 10000
 * default.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Shared.Base.Stream.Interfaces;
using Shared.Debug;

namespace Shared.Openssl
{
    public class SocketCommunication : ICommunication
    {
        private readonly string _debugName;
        private readonly Uri _url;
        /// <summary>
        /// Milliseconds; it stays 0 when the two-argument constructor is used.
        /// </summary>
        private readonly int _timeout;

        private Socket _socket;

        public SocketCommunication(Socket socket, string debugName)
        {
            _socket = socket;
            _debugName = debugName;
        }

        public SocketCommunication(Socket socket, int? timeout, string debugName) : this(socket, debugName)
        {
            // int? arithmetic: null times 1000 is null, so ?? gives 10000; 5 gives 5000.
            _timeout = timeout * 1000 ?? 10000;
        }

        public SocketCommunication(Uri url, int? timeout, string debugName)
        {
            _url = url;
            _timeout = timeout * 1000 ?? 10000;
            // InterNetwork limits this socket to IPv4. Only SendTimeout is set, so Receive keeps
            // the socket's receive timeout as it stands.
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
            {
                SendTimeout = _timeout
            };
            _debugName = debugName;
        }

        public void Connect(string ipAddress = null)
        {
            // An explicit address replaces the URL host but keeps the URL port; this overload
            // needs the URL constructor.
            Connect(new DnsEndPoint(ipAddress ?? _url.Host, _url.Port));
        }

        public void Connect(EndPoint endPoint)
        {
            // Dispose nulls the socket, so a disposed instance cannot connect again.
            if (_socket == null)
            {
                throw new IOException("No socket?");
            }

            if (_socket.Connected)
            {
                // Rejects a second Connect on a connected socket.
                throw new InvalidOperationException("There is already existing handle.");
            }

            IAsyncResult result;

            // A DnsEndPoint is split into host and port so BeginConnect resolves the name itself.
            if (endPoint is DnsEndPoint dnsEndPoint)
            {
                result = _socket.BeginConnect(dnsEndPoint.Host, dnsEndPoint.Port, null, null);
            }
            else
            {
                result = _socket.BeginConnect(endPoint, null, null);
            }

            // Waits up to the timeout; EndConnect still runs afterwards so the async operation is
            // completed and its error logged. On a timeout the socket is closed first, which ends
            // the pending connect, so EndConnect does not wait for the system's own timeout.
            bool success = result.AsyncWaitHandle.WaitOne(_timeout);
            if (!success)
            {
                // Closing also leaves the instance unusable, so later Send and Read report not
                // connected.
                _socket.Close();
            }

            try
            {
                // A connect error, such as a refused connection that finishes in time, fails the
                // connect as a timeout does.
                _socket.EndConnect(result);
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
                Log.Debug($"Connect [{_debugName}] Exception: {e.Message}");
                success = false;
            }

            if (!success)
            {
                Log.Debug($"Connect [{_debugName}]: Connection failed.");
                throw new IOException("Connection failed.");
            }
        }

        /// <summary>
        /// Shutdown can throw on a socket that never connected; its error is ignored so Dispose
        /// always closes and nulls the socket.
        /// </summary>
        public void Dispose()
        {
            if (_socket != null)
            {
                try
                {
                    _socket.Shutdown(SocketShutdown.Both);
                }
                catch
                {
                    // ignored
                }

                // A failing Read on another thread may dispose at the same time.
                _socket?.Close();
                // Null marks the instance as disposed for Connect, Send, Read and any repeated
                // Dispose.
                _socket = null;
            }
        }

        public void Send(byte[] data)
        {
            // Fails before sending when the instance was disposed or never connected.
            if (_socket == null || !_socket.Connected)
            {
                throw new IOException("Socket is not connected.");
            }

            try
            {
                // Any count other than data.Length is treated as a lost connection, the same as a
                // SocketException.
                int octetsWritten = _socket.Send(data);
                if (octetsWritten != data.Length)
                {
                    // Disposed before throwing so later calls see no socket.
                    Dispose();
                    Log.Debug(
                        $"Send [{_debugName}]: error octetswritten '{octetsWritten}' not equal to data.Length '{data.Length}'");
                    throw new IOException("Connection lost.");
                }
            }
            catch (SocketException e)
            {
                Dispose();
                Log.Debug($"Send [{_debugName}]: Connection died. {e.Message}");
                throw new IOException("Connection lost.");
            }
        }

        public byte[] Read(int extraTimeout = 0)
        {
            if (_socket == null || !_socket.Connected)
            {
                Log.Debug($"Read [{_debugName}]: Tried to read on a closed socket.");
                throw new IOException("Socket is not connected.");
            }

            // Returns at most 16384 bytes per call; longer messages take repeated Reads.
            byte[] buffer = new byte[16384];

            try
            {
                // Receive returns 0 when the peer has closed, which falls through to the same
                // lost-connection path as an error.
                var read = _socket.Receive(buffer);
                if (read > 0)
                {
                    byte[] receivedBuffer = new byte[read];
                    Array.Copy(buffer, receivedBuffer, read);
                    return receivedBuffer;
                }

                Log.Debug($"Read [{_debugName}]: Connection failed: octetsRead '{read}'. closing...");
            }
            catch (SocketException e)
            {
                Log.Debug($"Read [{_debugName}]: Connection died. {e.Message}");
            }

            // Both a zero-byte read and a SocketException end here, closing the socket before the
            // throw.
            Dispose();
            throw new IOException("Connection lost.");
        }
    }
}
