/*
 * Frames each message as one line of serialized text over a socket. Send writes each line under a
 * lock, so senders on different threads never interleave their text. A background reader reads the
 * incoming lines, turns each into a message and raises MessageReceived on its own thread. When the
 * stream ends or fails, the reader closes the socket and raises Closed once. Attach the handlers
 * before calling StartReading, or early messages reach no one.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace IDComponent.TCP
{
    /// <summary>
    /// One open socket carrying messages as lines. Used on both sides: by <see cref="TCPServer"/>
    /// for each client and by <see cref="TCPClient"/> for its link to the service.
    /// </summary>
    public class TCPConnection
    {
        private readonly TcpClient socket;
        private readonly StreamWriter writer;
        private readonly object writeLock = new object();

        public TCPConnection(TcpClient socket)
        {
            this.socket = socket;
            // UTF-8 without a byte-order mark and a bare "\n" line end let the peer's ReadLine
            // split the messages cleanly; AutoFlush sends each line at once.
            writer = new StreamWriter(socket.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
        }

        /// <summary>Profile (Windows user) of the program at the other end, from the messages it sent.</summary>
        public string ProfileName { get; set; }

        public event MessageReceivedEventHandler MessageReceived;

        public event EventHandler Closed;

        public void Send(TCPMessage message)
        {
            // The serialized text must contain no line break, or the reader would split it into
            // two unreadable lines.
            string line = TCPMessageSerializer.Serialize(message);
            lock (writeLock)
            {
                writer.WriteLine(line);
            }
        }

        /// <summary>Reads messages on a background thread until the socket closes.</summary>
        public void StartReading()
        {
            Thread reader = new Thread(ReadLoop) { IsBackground = true, Name = "TCPConnection reader" };
            reader.Start();
        }

        public void Close()
        {
            try
            {
                socket.Close();
            }
            catch (Exception ex)
            {
                TCPServer.WriteLog("TCPConnection close: " + ex.Message + Environment.NewLine);
            }
        }

        private void ReadLoop()
        {
            try
            {
                using (StreamReader reader = new StreamReader(socket.GetStream(), Encoding.UTF8))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Blank lines are skipped rather than passed to the serializer.
                        if (line.Length == 0)
                        {
                            continue;
                        }
                        TCPMessage message;
                        try
                        {
                            message = TCPMessageSerializer.Deserialize(line);
                        }
                        catch (Exception ex)
                        {
                            TCPServer.WriteLog("Unreadable TCP message: " + ex.Message + Environment.NewLine);
                            // An unreadable line is logged and dropped, and the connection stays
                            // open.
                            continue;
                        }
                        try
                        {
                            MessageReceived?.Invoke(this, message);
                        }
                        catch (Exception ex)
                        {
                            // A failing handler is logged, so it does not stop the reader for
                            // later messages.
                            TCPServer.WriteLog("Error in TCP message handler: " + ex + Environment.NewLine);
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                // This runs on every exit path: the peer ending the stream, an I/O error, or a
                // socket already closed by Close on another thread.
                Close();
                Closed?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
