/*
 * Runs a background listener that creates a pipe instance for each client connection and hands it
 * to a thread of its own, so several clients are served at once. Each thread reads newline-ended
 * JSON requests and carries each out with Execute. It writes back exactly one answer line per
 * request, which keeps the client's requests and answers paired. Start must run before clients can
 * connect. Stop clears the flag and makes a throwaway connection so the blocked wait returns and
 * the loop ends. Failures are appended to a text log.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace IDComponent.NamedPipes
{
    /// <summary>
    /// The service's file writer: it reads <see cref="FileWriterMessage"/>s (one JSON line each)
    /// from the pipe <see cref="PipeName"/>, carries them out and answers "OK" or "ERR reason".
    /// </summary>
    public class FileWriterPipeServer
    {
        public const string PipeName = "BriveDorFileWriter";

        private readonly string localPath;
        private readonly string exePath;
        /// <summary>
        /// volatile so the listener thread sees the change Stop makes from another thread.
        /// </summary>
        private volatile bool running;
        private Thread listenThread;

        public FileWriterPipeServer(string localPath, string exePath)
        {
            this.localPath = localPath;
            this.exePath = exePath;
        }

        public void Start()
        {
            running = true;
            listenThread = new Thread(ListenLoop) { IsBackground = true, Name = "FileWriterPipeServer" };
            listenThread.Start();
        }

        public void Stop()
        {
            running = false;
            try
            {
                // Wakes the waiting listener so it sees the stop.
                using (NamedPipeClientStream wake = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut))
                {
                    // This completes the listener's pending WaitForConnection; the loop then finds
                    // running false, disposes that instance and exits. With no listener, Connect
                    // times out after 500 ms and throws.
                    wake.Connect(500);
                }
            }
            catch (Exception)
            {
                // Nothing was listening.
            }
        }

        private void ListenLoop()
        {
            while (running)
            {
                NamedPipeServerStream pipe = null;
                try
                {
                    // MaxAllowedServerInstances lets a new instance wait for the next client while
                    // earlier ones are still being served on their threads.
                    pipe = new NamedPipeServerStream(PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte);
                    pipe.WaitForConnection();
                }
                catch (Exception ex)
                {
                    Log("FileWriterPipeServer listen: " + ex.Message);
                    pipe?.Dispose();
                    // The one-second pause keeps a failure that repeats, such as a pipe that
                    // cannot be created, from making the loop spin.
                    Thread.Sleep(1000);
                    continue;
                }
                if (!running)
                {
                    pipe.Dispose();
                    break;
                }
                NamedPipeServerStream connected = pipe;
                new Thread(() => Serve(connected)) { IsBackground = true }.Start();
            }
        }

        private void Serve(NamedPipeServerStream pipe)
        {
            using (pipe)
            {
                try
                {
                    StreamReader reader = new StreamReader(pipe, Encoding.UTF8);
                    StreamWriter writer = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                    string line;
                    // ReadLine returns null when the client closes its end, which ends the loop
                    // and disposes the pipe.
                    while ((line = reader.ReadLine()) != null)
                    {
                        string answer;
                        try
                        {
                            Execute(JsonConvert.DeserializeObject<FileWriterMessage>(line));
                            answer = "OK";
                        }
                        catch (Exception ex)
                        {
                            Log("FileWriterPipeServer request failed: " + ex.Message);
                            // A failed request, including JSON that does not deserialize, gets
                            // "ERR " and the exception message; the connection stays open for
                            // further requests.
                            answer = "ERR " + ex.Message;
                        }
                        writer.WriteLine(answer);
                    }
                }
                catch (IOException)
                {
                    // The client went away.
                }
            }
        }

        /// <summary>Carries out one request.</summary>
        public void Execute(FileWriterMessage message)
        {
            // Both commands run the same steps; any other command value does nothing and is still
            // answered "OK".
            switch (message.Command)
            {
                case FileWriterCommand.GrantPermissions:
                case FileWriterCommand.GrantPermissionForCustomerFolder:
                    if (!string.IsNullOrEmpty(message.FolderPath))
                    {
                        // CreateDirectory also succeeds on an existing folder, so a repeated
                        // request does not fail here.
                        Directory.CreateDirectory(message.FolderPath);
                        GrantWrite(message.FolderPath, true);
                    }
                    if (!string.IsNullOrEmpty(message.FilePath))
                    {
                        string folder = Path.GetDirectoryName(message.FilePath);
                        if (!string.IsNullOrEmpty(folder))
                        {
                            Directory.CreateDirectory(folder);
                        }
                        if (!File.Exists(message.FilePath))
                        {
                            // An empty file is written only when none exists, so an existing file
                            // keeps its content before its rights are widened.
                            File.WriteAllText(message.FilePath, string.Empty);
                        }
                        GrantWrite(message.FilePath, false);
                    }
                    break;
            }
        }

        /// <summary>
        /// Gives the local users modify rights. Where ACLs are not supported (Mono on Linux) the
        /// read-only flag is cleared instead.
        /// </summary>
        private void GrantWrite(string path, bool isFolder)
        {
            try
            {
                SecurityIdentifier users = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                if (isFolder)
                {
                    DirectoryInfo info = new DirectoryInfo(path);
                    DirectorySecurity security = info.GetAccessControl();
                    // Container and object inheritance carry the Modify rule to subfolders and
                    // files inside the folder, including those created later.
                    security.AddAccessRule(new FileSystemAccessRule(users, FileSystemRights.Modify,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                    info.SetAccessControl(security);
                }
                else
                {
                    FileInfo info = new FileInfo(path);
                    FileSecurity security = info.GetAccessControl();
                    security.AddAccessRule(new FileSystemAccessRule(users, FileSystemRights.Modify, AccessControlType.Allow));
                    info.SetAccessControl(security);
                }
            }
            catch (Exception)
            {
                // Any failure of the ACL steps falls back here; if this throws too, for example on
                // a missing path, Serve answers the request with "ERR".
                FileAttributes attributes = File.GetAttributes(path);
                if ((attributes & FileAttributes.ReadOnly) != 0)
                {
                    File.SetAttributes(path, attributes & ~FileAttributes.ReadOnly);
                }
            }
        }

        private void Log(string text)
        {
            try
            {
                // The local path is used when set; otherwise the exe path, and when that is null,
                // the application base folder.
                string folder = string.IsNullOrEmpty(localPath) ? exePath : localPath;
                File.AppendAllText(Path.Combine(folder ?? AppDomain.CurrentDomain.BaseDirectory, "FileWriterPipe.txt"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
            }
            catch (Exception)
            {
                // Logging must never stop the writer.
            }
        }
    }
}
