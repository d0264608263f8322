using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using Newtonsoft.Json;

namespace IDComponent.NamedPipes
{
    /// <summary>
    /// A program's link to the service's <see cref="FileWriterPipeServer"/>: it asks the service
    /// to do file work that the user's own rights do not allow.
    /// </summary>
    public class FileWriterPipeClient
    {
        private static readonly FileWriterPipeClient instance = new FileWriterPipeClient();
        private readonly object sendLock = new object();
        private NamedPipeClientStream pipe;
        private StreamReader reader;
        private StreamWriter writer;

        private FileWriterPipeClient()
        {
            ProfileName = Environment.UserName;
        }

        public static FileWriterPipeClient Instance
        {
            get { return instance; }
        }

        public string ProfileName { get; private set; }

        /// <summary>Sets the profile that the requests are made for; the pipe opens with the first request.</summary>
        public void Initialize(string profileName)
        {
            if (!string.IsNullOrEmpty(profileName))
            {
                ProfileName = profileName;
            }
        }

        /// <summary>Sends a request and waits for the service to carry it out.</summary>
        public bool PrioritySend(FileWriterMessage message)
        {
            return Send(message, true);
        }

        /// <summary>
        /// Sends a request. With waitForReply the call returns whether the service carried it out;
        /// without, whether it was handed over.
        /// </summary>
        public bool Send(FileWriterMessage message, bool waitForReply)
        {
            if (string.IsNullOrEmpty(message.ProfileName))
            {
                message.ProfileName = ProfileName;
            }
            string line = JsonConvert.SerializeObject(message);
            lock (sendLock)
            {
                for (int attempt = 0; attempt < 2; attempt++)
                {
                    if (pipe == null && !Connect(3000))
                    {
                        return false;
                    }
                    try
                    {
                        writer.WriteLine(line);
                        // The server answers every request; the answer is always read so that the
                        // next request does not pick it up.
                        string answer = reader.ReadLine();
                        if (answer == null)
                        {
                            throw new IOException("file writer closed the pipe");
                        }
                        return !waitForReply || answer == "OK";
                    }
                    catch (IOException)
                    {
                        Disconnect();
                    }
                }
                return false;
            }
        }

        private bool Connect(int timeout)
        {
            if (pipe != null)
            {
                return true;
            }
            NamedPipeClientStream opened = new NamedPipeClientStream(".", FileWriterPipeServer.PipeName, PipeDirection.InOut);
            try
            {
                opened.Connect(timeout);
            }
            catch (Exception)
            {
                opened.Dispose();
                return false;
            }
            pipe = opened;
            reader = new StreamReader(opened, Encoding.UTF8);
            writer = new StreamWriter(opened, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            return true;
        }

        private void Disconnect()
        {
            try
            {
                pipe?.Dispose();
            }
            catch (Exception)
            {
                // Already broken.
            }
            pipe = null;
            reader = null;
            writer = null;
        }
    }
}
