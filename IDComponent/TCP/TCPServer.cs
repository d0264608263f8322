using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace IDComponent.TCP
{
    /// <summary>
    /// Listens on 127.0.0.1:<see cref="Port"/> for the main application, the trays and the
    /// console tools, reads their messages and writes messages to them.
    /// </summary>
    public class TCPServer
    {
        /// <summary>Port shared by the service and its clients.</summary>
        public static int Port = 15642;

        private static readonly object logLock = new object();
        private readonly List<TCPConnection> connections = new List<TCPConnection>();
        private TcpListener listener;
        private Thread acceptThread;

        public event MessageReceivedEventHandler MessageReceived;

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "TCPServer accept" };
            acceptThread.Start();
            WriteLog("TCP server listening on port " + Port + Environment.NewLine);
        }

        public void Stop()
        {
            try
            {
                listener?.Stop();
            }
            catch (Exception ex)
            {
                WriteLog("TCP server stop: " + ex.Message + Environment.NewLine);
            }
            foreach (TCPConnection connection in Connections)
            {
                connection.Close();
            }
        }

        /// <summary>A copy of the open client connections.</summary>
        public List<TCPConnection> Connections
        {
            get
            {
                lock (connections)
                {
                    return new List<TCPConnection>(connections);
                }
            }
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient socket;
                try
                {
                    socket = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    // The listener was stopped.
                    return;
                }
                TCPConnection connection = new TCPConnection(socket);
                connection.MessageReceived += (sender, message) => MessageReceived?.Invoke(sender, message);
                connection.Closed += (sender, e) =>
                {
                    lock (connections)
                    {
                        connections.Remove(connection);
                    }
                };
                lock (connections)
                {
                    connections.Add(connection);
                }
                connection.StartReading();
            }
        }

        /// <summary>Appends a line to the TCP log (TCPLog.txt beside the program).</summary>
        public static void WriteLog(string text)
        {
            Append("TCPLog.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text);
        }

        /// <summary>Appends a line to the TCP trace (TCPTrace.txt beside the program).</summary>
        public static void WriteTrace(string text)
        {
            Append("TCPTrace.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
        }

        private static void Append(string fileName, string text)
        {
            try
            {
                lock (logLock)
                {
                    File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName), text);
                }
            }
            catch (Exception)
            {
                // Logging must never stop the caller.
            }
        }
    }
}
