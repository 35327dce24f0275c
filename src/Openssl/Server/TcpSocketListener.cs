/*
 * Listens on a loopback TCP port and hands each accepted socket, wrapped in SocketCommunication,
 * to OnConnectionOpen subscribers. Start opens the listener, then runs the accept loop on a
 * LongThread. When quitOnConnectionLost is set, which is the default, the loop ends after the
 * first accepted connection. A SocketException while still running replaces the listener on the
 * same port. Dispose clears _running, then shuts down and stops the listener to wake the blocked
 * AcceptSocket, and waits for the thread.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Shared.Base.Stream.Interfaces;
using Shared.Debug;
using Shared.Utility;
using Shared.Utility.Thread;

namespace Shared.Openssl.Server
{
    public class TcpSocketListener : ICommunicationServer
    {
        private readonly int _port;
        private TcpListener _tcpListener;
        private LongThreadHandle _acceptTask;
        private readonly string _name;
        private readonly bool _quitOnConnectionLost;
        /// <summary>
        /// Set by StartAcceptTask and cleared by Dispose or after a single accept. The catch block
        /// reads it to tell a deliberate stop from a failure.
        /// </summary>
        private bool _running;

        public TcpSocketListener(int port, string name, bool quitOnConnectionLost = true)
        {
            _name = name;
            _quitOnConnectionLost = quitOnConnectionLost;
            _port = port;
        }

        public event ConnectionOpenDelegate OnConnectionOpen;

        public void Dispose()
        {
            Log.Debug($"dispose {_name}");
            // Cleared before Stop so the SocketException thrown into AcceptSocket ends the loop
            // instead of restarting the listener.
            _running = false;

            try
            {
                // Shutdown on a listening socket may throw; the listener is stopped next
                // regardless.
                _tcpListener?.Server.Shutdown(SocketShutdown.Both);
            }
            catch
            {
                // ignored
            }

            _tcpListener?.Stop();
            // Blocks until the accept loop has returned; it does nothing if Start never ran.
            _acceptTask?.Wait();
            _tcpListener = null;
        }

        public void Start()
        {
            StartNewListener();
            _acceptTask = StartAcceptTask();
        }

        private LongThreadHandle StartAcceptTask()
        {
            // Set before the thread starts so the loop's first check sees true.
            _running = true;
            return LongThread.Run(() =>
            {
                while (_running)
                {
                    try
                    {
                        Socket socket = _tcpListener.AcceptSocket();
                        // Runs the handlers on the accept thread, so no further connection is
                        // accepted until they return.
                        NotifyOnConnectionOpen(new SocketCommunication(socket, _name));
                        // With the default true, only one connection is ever accepted; the
                        // listener stays started until Dispose.
                        if (_quitOnConnectionLost)
                        {
                            _running = false;
                            break;
                        }
                    }
                    catch (SocketException e)
                    {
                        if (_running)
                        {
                            Log.Warn($"Listener stopped working unexpectedly: {e.Message}");
                            // Stops the failed listener, which frees its port, and replaces it in
                            // place; if that throws, the exception leaves the accept thread.
                            _tcpListener.Stop();
                            StartNewListener();
                        }
                    }
                }
            }, _name + " TCP Socket Listener");
        }

        /// <summary>
        /// Replaces _tcpListener, which the accept loop reads, so a restart takes effect on its
        /// next AcceptSocket.
        /// </summary>
        private void StartNewListener()
        {
            try
            {
                Log.Debug($"start before listen {_name}");
                _tcpListener = new TcpListener(new IPEndPoint(IPAddress.Loopback, _port));
                // Sets the IP time-to-live on the listening socket to 1.
                _tcpListener.Server.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.IpTimeToLive, 1);
                _tcpListener.Start();
                Log.Debug($"start after listen {_name}");
            }
            catch (SocketException e)
            {
                Log.Fatal($"Couldn't listen to port: {_port} due to {e}");
                throw new IOException($"Couldn't listen to port: {_port}");
            }
            catch (Exception e)
            {
                Log.Fatal($"error while starting new listener: {e}");
                throw;
            }
        }

        public void NotifyOnConnectionOpen(ICommunication socket)
        {
            // With no subscribers nothing is invoked.
            OnConnectionOpen?.Invoke(socket);
        }
    }
}
