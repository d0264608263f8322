/*
 * Runs a background thread that serves one sender at a time on an inbound pipe and passes each
 * UTF-8 line it reads to DataReceived subscribers. When a sender disconnects, a new server
 * instance is made for the next one, and any error pauses the loop for a second before it tries
 * again.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace IDComponent.NamedPipes
{
    /// <summary>
    /// Listens on a named pipe and raises <see cref="DataReceived"/> for every text line a sender
    /// writes (the tray hears the sync engine this way).
    /// </summary>
    public class NamedPipe
    {
        /// <summary>
        /// Volatile so the listener thread sees a change made on another thread; it is tested once
        /// per connection.
        /// </summary>
        private volatile bool running;

        public delegate void DataReceivedHandler(string message);

        public event DataReceivedHandler DataReceived;

        /// <summary>Pipe name; the Windows form \\.\pipe\name is accepted.</summary>
        public string PipeName { get; set; }

        public void Start()
        {
            running = true;
            // A background thread does not keep the process alive.
            new Thread(ListenLoop) { IsBackground = true, Name = "NamedPipe " + PipeName }.Start();
        }

        private void ListenLoop()
        {
            string name = PipeName ?? string.Empty;
            // NamedPipeServerStream takes the bare name, so \\.\pipe\abc becomes abc.
            const string prefix = @"\\.\pipe\";
            if (name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                name = name.Substring(prefix.Length);
            }
            while (running)
            {
                try
                {
                    // With one allowed instance, a second sender waits until this one is disposed
                    // and the loop recreates it.
                    using (NamedPipeServerStream pipe = new NamedPipeServerStream(name, PipeDirection.In, 1, PipeTransmissionMode.Byte))
                    {
                        pipe.WaitForConnection();
                        StreamReader reader = new StreamReader(pipe, Encoding.UTF8);
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            // Handlers run on the listener thread, once for each line, until the
                            // sender closes and ReadLine returns null.
                            DataReceived?.Invoke(line);
                        }
                    }
                }
                catch (Exception)
                {
                    // Waiting before a retry keeps a failing pipe creation from spinning the loop.
                    Thread.Sleep(1000);
                }
            }
        }
    }
}
