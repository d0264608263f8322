using System;
using System.Collections.Generic;
using System.Threading;
using IDComponent.TCP;

namespace IDComponent
{
    /// <summary>
    /// The service's side of the TCP link: it listens for the main application, the trays and
    /// the console tools, answers their liveness pings, hands the messages of one program to the
    /// others of the same profile, runs the jobs they request and sends progress and results to
    /// them.
    /// </summary>
    public class TCPIP
    {
        private static readonly TCPIP instance = new TCPIP();
        private readonly Dictionary<string, ProgressResponse> lastProgress = new Dictionary<string, ProgressResponse>(StringComparer.OrdinalIgnoreCase);
        private TCPServer server;

        public static TCPIP Instance
        {
            get { return instance; }
        }

        /// <summary>Every message a client sent, for the service's own handlers.</summary>
        public event MessageReceivedEventHandler MessageReceived;

        /// <summary>
        /// Runs a job requested by an <see cref="ApplicationCommand"/> (profile, command) and
        /// returns its result. The service sets it to its job runner.
        /// </summary>
        public Func<string, ApplicationCommand, BackupRestoreResult> ApplicationCommandProcessor { get; set; }

        public void Start()
        {
            if (server != null)
            {
                return;
            }
            TCPServer started = new TCPServer();
            started.MessageReceived += OnMessageReceived;
            started.Start();
            server = started;
        }

        public void Stop()
        {
            TCPServer current = server;
            server = null;
            current?.Stop();
        }

        /// <summary>
        /// Sends a message to the clients: to those of its profile when IsProfileSpecific is set,
        /// else to all. A progress message is kept as the last one of its user and profile.
        /// </summary>
        public void SendMessage(TCPMessage message)
        {
            ProgressResponse progress = message as ProgressResponse;
            if (progress != null)
            {
                lock (lastProgress)
                {
                    lastProgress[ProgressKey(progress.UserName, progress.ProfileName)] = progress;
                }
            }
            Deliver(message, null);
        }

        /// <summary>The last progress sent for a user and profile, or null.</summary>
        public ProgressResponse GetLastInteractiveProgress(string userName, string profileName)
        {
            lock (lastProgress)
            {
                ProgressResponse progress;
                return lastProgress.TryGetValue(ProgressKey(userName, profileName), out progress) ? progress : null;
            }
        }

        /// <summary>
        /// Runs the job of an application command through <see cref="ApplicationCommandProcessor"/>
        /// and sends its result to the profile's clients, after beforeResult where one is given;
        /// isSchedule marks the result as a scheduled run's.
        /// </summary>
        public void ProcessApplicationCommands(string profileName, ApplicationCommand command, TCPMessage beforeResult = null, bool isSchedule = false)
        {
            string operation = IsRestore(command.Command) ? "restore" : "backup";
            ServerOperationsManager.Instance.OperationStarted(command.UserName, profileName, operation);
            BackupRestoreResult result;
            try
            {
                Func<string, ApplicationCommand, BackupRestoreResult> processor = ApplicationCommandProcessor;
                if (processor == null)
                {
                    result = new BackupRestoreResult(true, "No job runner for " + command.Command, string.Empty, command.Command.ToString(), false, false, command.UserName, false);
                }
                else
                {
                    result = processor(profileName, command);
                }
            }
            catch (Exception ex)
            {
                TCPServer.WriteLog("Error in ProcessApplicationCommands: " + ex + Environment.NewLine);
                result = new BackupRestoreResult(true, ex.Message, string.Empty, command.Command.ToString(), false, false, command.UserName, false);
            }
            finally
            {
                ServerOperationsManager.Instance.OperationEnded(command.UserName, operation);
            }
            if (result != null)
            {
                result.ProfileName = profileName;
                result.IsProfileSpecific = true;
                result.IsSchedule |= isSchedule;
                if (string.IsNullOrEmpty(result.BackupSetName))
                {
                    result.BackupSetName = command.BackupSetName;
                }
                if (beforeResult != null)
                    SendMessage(beforeResult);
                SendMessage(result);
            }
        }

        private static bool IsRestore(ApplicationCommands command)
        {
            return command == ApplicationCommands.START_RESTORE || command == ApplicationCommands.RestoreFromLocation
                || command == ApplicationCommands.VMBrowse || command == ApplicationCommands.VM_START_RESTORE
                || command == ApplicationCommands.START;
        }

        private static string ProgressKey(string userName, string profileName)
        {
            return (userName ?? string.Empty) + "|" + (profileName ?? string.Empty);
        }

        private void OnMessageReceived(object sender, TCPMessage message)
        {
            TCPConnection from = (TCPConnection)sender;
            if (!string.IsNullOrEmpty(message.ProfileName))
            {
                from.ProfileName = message.ProfileName;
            }

            TCPCommand command = message as TCPCommand;
            if (command != null && command.Command == Commands.TestServerActive)
            {
                // The tray's liveness ping: the same command goes back to the sender only.
                from.Send(command);
                return;
            }
            if (command != null && (command.Command == Commands.TrayCommand || command.Command == Commands.LOAD_USER_DETAILS))
            {
                SendCachedProgress(from);
            }

            UpdateNickName nickName = message as UpdateNickName;
            if (nickName != null)
            {
                ServerOperationsManager.Instance.UpdateMPCName(message.ProfileName, nickName.NickName);
            }

            ApplicationCommand appCommand = message as ApplicationCommand;
            if (appCommand != null && !(appCommand is DeleteDBEntriesApplicationCommand))
            {
                string profile = message.ProfileName;
                new Thread(() => ProcessApplicationCommands(profile, appCommand)) { IsBackground = true }.Start();
            }
            else
            {
                Deliver(message, from);
            }

            try
            {
                MessageReceived?.Invoke(this, message);
            }
            catch (Exception ex)
            {
                TCPServer.WriteLog("Error in service message handler: " + ex + Environment.NewLine);
            }
        }

        /// <summary>A client that registers gets the last progress of its profile, marked as cached.</summary>
        private void SendCachedProgress(TCPConnection client)
        {
            List<ProgressResponse> cached = new List<ProgressResponse>();
            lock (lastProgress)
            {
                foreach (ProgressResponse progress in lastProgress.Values)
                {
                    if (!progress.IsProfileSpecific || string.Equals(progress.ProfileName, client.ProfileName, StringComparison.OrdinalIgnoreCase))
                    {
                        cached.Add(progress);
                    }
                }
            }
            foreach (ProgressResponse progress in cached)
            {
                progress.IsCached = true;
                try
                {
                    client.Send(progress);
                }
                finally
                {
                    progress.IsCached = false;
                }
            }
        }

        private void Deliver(TCPMessage message, TCPConnection except)
        {
            TCPServer current = server;
            if (current == null)
            {
                return;
            }
            foreach (TCPConnection client in current.Connections)
            {
                if (ReferenceEquals(client, except))
                {
                    continue;
                }
                // A message left with the service's own user as profile was not addressed to a
                // profile, so every client gets it.
                if (message.IsProfileSpecific && client.ProfileName != null
                    && !string.Equals(message.ProfileName, Environment.UserName, StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(client.ProfileName, message.ProfileName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                try
                {
                    client.Send(message);
                }
                catch (Exception ex)
                {
                    TCPServer.WriteLog("Send to client failed: " + ex.Message + Environment.NewLine);
                }
            }
        }
    }
}
