using System;
using System.Collections.Generic;
using System.Threading;
using IDComponent.AdvanceBackup.SQLUserDefinedTypes;
using IDComponent.TCP;
using Microsoft.Win32;

namespace BriveDor.ViewModels.ServerBackup.SQLServer
{
    /// <summary>
    /// Signs in to a SQL Server through the service: the credentials go out as a SQLLoginCommand
    /// and the service's GetDatabaseList answer brings the databases, or the failure. The
    /// instances offered for sign-in are those this machine's SQL Server key lists.
    /// </summary>
    public class SQLLogin
    {
        private readonly SynchronizationContext uiContext;
        private string userName, password, server;

        /// <summary>Raised (on the captured context when there is one) when the service lists the databases.</summary>
        public event Action LoginSucceeded;
        /// <summary>Raised when the service could not sign in with the given credentials.</summary>
        public event Action LoginFailed;

        public List<string> sqlinstances { get; private set; }
        public List<DatabaseDetail> Databases { get; private set; }
        public List<string> SimpleDbList { get; private set; }

        public SQLLogin(SynchronizationContext context)
        {
            uiContext = context;
            Databases = new List<DatabaseDetail>();
            SimpleDbList = new List<string>();
            sqlinstances = ReadInstances();
        }

        public void setdata(string user, string pwd, string host)
        {
            userName = user ?? string.Empty;
            password = pwd ?? string.Empty;
            server = host;
        }

        public void Sql_Login()
        {
            TCPClientWrapper.Instance.MessageReceived -= OnMessageReceived;
            TCPClientWrapper.Instance.MessageReceived += OnMessageReceived;
            Databases = new List<DatabaseDetail>();
            TCPClientWrapper.Instance.SendMessage(new SQLLoginCommand(userName, password, server));
        }

        private void OnMessageReceived(object sender, TCPMessage message)
        {
            AdvanceBackupResponse response = message as AdvanceBackupResponse;
            if (response == null || response.CommandType != AdvanceCommands.GetDatabaseList)
                return;
            TCPClientWrapper.Instance.MessageReceived -= OnMessageReceived;
            if (response.IsSuccess)
            {
                Databases = response.Response as List<DatabaseDetail> ?? new List<DatabaseDetail>();
                SimpleDbList = response.SimpleDBList ?? new List<string>();
            }
            Action done = response.IsSuccess ? LoginSucceeded : LoginFailed;
            if (done == null)
                return;
            if (uiContext != null)
                uiContext.Post(_ => done(), null);
            else
                done();
        }

        /// <summary>
        /// The instance names under HKLM\SOFTWARE\Microsoft\Microsoft SQL Server (InstalledInstances):
        /// the default instance is the machine name, a named one MACHINE\NAME.
        /// </summary>
        private static List<string> ReadInstances()
        {
            List<string> instances = new List<string>();
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server"))
                {
                    string[] names = key == null ? null : key.GetValue("InstalledInstances") as string[];
                    if (names == null)
                        return instances;
                    foreach (string name in names)
                        instances.Add(name.Equals("MSSQLSERVER", StringComparison.OrdinalIgnoreCase) ? Environment.MachineName : Environment.MachineName + "\\" + name);
                }
            }
            catch (Exception)
            {
            }
            return instances;
        }
    }
}
