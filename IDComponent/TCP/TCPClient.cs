using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace IDComponent.TCP
{
    /// <summary>
    /// A program's link to the service's <see cref="TCPServer"/>. It connects in the background
    /// and reconnects after the service stops; messages from the service arrive through
    /// <see cref="MessageReceived"/>.
    /// </summary>
    public class TCPClient
    {
        private readonly object sync = new object();
        private TCPConnection connection;
        private Thread connectThread;
        private bool listening;
        private EventHandler<EventArgs> connected;

        public event MessageReceivedEventHandler MessageReceived;

        /// <summary>
        /// Raised once the link to the service is up. A handler added while the link is already up
        /// is called at once, so a program that subscribes late still registers itself.
        /// </summary>
        public event EventHandler<EventArgs> clientConnected
        {
            add
            {
                lock (sync)
                {
                    connected += value;
                }
                if (IsConnected)
                {
                    ThreadPool.QueueUserWorkItem(state => value(this, EventArgs.Empty));
                }
            }
            remove
            {
                lock (sync)
                {
                    connected -= value;
                }
            }
        }

        /// <summary>Raised when an open link to the service is lost.</summary>
        public event EventHandler<EventArgs> clientDisconnected;

        /// <summary>Raised when the service went away (the link closed from its side).</summary>
        public event EventHandler<EventArgs> ServerStopped;

        /// <summary>Raised when the service tells its clients that it is stopping (GuiSessionChange "Stopped").</summary>
        public event EventHandler<EventArgs> CloseApp;

        public bool IsConnected
        {
            get { return connection != null; }
        }

        /// <summary>Starts connecting to the service in the background, retrying until it answers.</summary>
        public void StartClientConnection()
        {
            lock (sync)
            {
                listening = true;
                if (connectThread != null && connectThread.IsAlive)
                {
                    return;
                }
                connectThread = new Thread(ConnectLoop) { IsBackground = true, Name = "TCPClient connect" };
                connectThread.Start();
            }
        }

        /// <summary>Closes the link and stops reconnecting until the next StartClientConnection.</summary>
        public void StopListening()
        {
            TCPConnection current;
            lock (sync)
            {
                listening = false;
                current = connection;
                connection = null;
            }
            current?.Close();
        }

        /// <summary>
        /// Sends a message to the service. Without a link it tries to connect once; when the
        /// service is not there the message is dropped and logged.
        /// </summary>
        public void SendMessage(TCPMessage message)
        {
            TCPConnection current = connection ?? TryConnect();
            if (current == null)
            {
                TCPServer.WriteLog("Service not reachable, message dropped: " + message.GetType().Name + Environment.NewLine);
                StartClientConnection();
                return;
            }
            try
            {
                current.Send(message);
            }
            catch (Exception ex)
            {
                TCPServer.WriteLog("Send failed: " + ex.Message + Environment.NewLine);
            }
        }

        private void ConnectLoop()
        {
            while (listening && connection == null)
            {
                if (TryConnect() == null)
                {
                    Thread.Sleep(2000);
                }
            }
        }

        private TCPConnection TryConnect()
        {
            lock (sync)
            {
                if (connection != null)
                {
                    return connection;
                }
                TcpClient socket = new TcpClient();
                try
                {
                    socket.Connect(IPAddress.Loopback, TCPServer.Port);
                }
                catch (SocketException)
                {
                    socket.Close();
                    return null;
                }
                TCPConnection opened = new TCPConnection(socket);
                opened.MessageReceived += OnMessageReceived;
                opened.Closed += OnClosed;
                connection = opened;
                listening = true;
                opened.StartReading();
            }
            EventHandler<EventArgs> handlers = connected;
            if (handlers != null)
            {
                ThreadPool.QueueUserWorkItem(state => handlers(this, EventArgs.Empty));
            }
            return connection;
        }

        private void OnMessageReceived(object sender, TCPMessage message)
        {
            TCPCommand command = message as TCPCommand;
            if (command != null && command.Command == Commands.GuiSessionChange && command.Contents == "Stopped")
            {
                CloseApp?.Invoke(this, EventArgs.Empty);
            }
            MessageReceived?.Invoke(this, message);
        }

        private void OnClosed(object sender, EventArgs e)
        {
            bool wasCurrent;
            lock (sync)
            {
                wasCurrent = ReferenceEquals(connection, sender);
                if (wasCurrent)
                {
                    connection = null;
                }
            }
            if (!wasCurrent)
            {
                // Closed by StopListening.
                return;
            }
            clientDisconnected?.Invoke(this, EventArgs.Empty);
            ServerStopped?.Invoke(this, EventArgs.Empty);
            // At process exit the runtime closes the socket too; no new connect thread can start then.
            if (listening && !Environment.HasShutdownStarted)
            {
                StartClientConnection();
            }
        }
    }
}
