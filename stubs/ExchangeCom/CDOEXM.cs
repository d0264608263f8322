// Stands in for the Exchange host's CDOEXM COM library (storage groups and their mailbox and
// public stores). There is no Exchange server here: the host is a folder named by the setting
// EXCHANGE_HOST_DIR (environment variable; default "ExchangeHost" beside this assembly):
//   <host>\<storage group>\              one folder per storage group (its system file path)
//   <host>\<storage group>\Mailbox\*.edb mailbox store databases
//   <host>\<storage group>\Public\*.edb  public store databases
//   <host>\<storage group>\Mailbox\<db>\<mailbox>\  the mailboxes of a mailbox store (their items as files)
// A store is offline (dismounted) while a file "<name>.edb.offline" sits beside it; its quotas
// (KB: store, over quota, hard limit) are the three numbers of "<name>.edb.quota", -1 when unset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ADODB;

namespace CDOEXM
{
    public enum CDOEXMStoreStatus { cdoexmOnline = 0, cdoexmOffline = 1 }

    /// <summary>Opens an item of the host by URL: a server name, or a storage group or store path.</summary>
    public class DataSource
    {
        private readonly Action<string> open;

        internal DataSource(Action<string> open)
        {
            this.open = open;
        }

        public string SourceURL { get; private set; }

        public void Open(string SourceURL, object ActiveConnection, ConnectModeEnum Mode, RecordCreateOptionsEnum CreateOptions, RecordOpenOptionsEnum Options, string UserName, string Password)
        {
            open(SourceURL);
            this.SourceURL = SourceURL;
        }

        internal static string HostRoot
        {
            get
            {
                string sRoot = Environment.GetEnvironmentVariable("EXCHANGE_HOST_DIR");
                return string.IsNullOrEmpty(sRoot) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExchangeHost") : sRoot;
            }
        }
    }

    public class ExchangeServerClass
    {
        private string[] storageGroups = new string[0];

        public ExchangeServerClass()
        {
            DataSource = new DataSource(sServer =>
            {
                // Only this machine's server is hosted here.
                if (!string.Equals(sServer, Environment.MachineName, StringComparison.OrdinalIgnoreCase) || !Directory.Exists(DataSource.HostRoot))
                    throw new DirectoryNotFoundException("Exchange server not found: " + sServer);
                storageGroups = Directory.GetDirectories(DataSource.HostRoot).OrderBy(s => s).ToArray();
            });
        }

        public DataSource DataSource { get; }

        /// <summary>URLs of the server's storage groups.</summary>
        public object StorageGroups => storageGroups;
    }

    public interface IStorageGroup
    {
        DataSource DataSource { get; }
        string Name { get; }
        string SystemFilePath { get; }
        object MailboxStoreDBs { get; }
        object PublicStoreDBs { get; }
    }

    public class StorageGroupClass : IStorageGroup
    {
        private string sPath;

        public StorageGroupClass()
        {
            DataSource = new DataSource(sUrl =>
            {
                if (!Directory.Exists(sUrl))
                    throw new DirectoryNotFoundException("Storage group not found: " + sUrl);
                sPath = sUrl;
            });
        }

        public DataSource DataSource { get; }
        public string Name => Path.GetFileName(sPath.TrimEnd('\\', '/'));
        public string SystemFilePath => sPath;
        public object MailboxStoreDBs => Stores("Mailbox");
        public object PublicStoreDBs => Stores("Public");

        private string[] Stores(string sKind)
        {
            string sDir = Path.Combine(sPath, sKind);
            return Directory.Exists(sDir) ? Directory.GetFiles(sDir, "*.edb").OrderBy(s => s).ToArray() : new string[0];
        }
    }

    public interface PublicStoreDB
    {
        DataSource DataSource { get; }
        string Name { get; }
        CDOEXMStoreStatus Status { get; }
    }

    public interface MailboxStoreDB : PublicStoreDB
    {
        int StoreQuota { get; }
        int OverQuotaLimit { get; }
        int HardLimit { get; }
    }

    public class PublicStoreDBClass : PublicStoreDB
    {
        protected string sFile;

        public PublicStoreDBClass()
        {
            DataSource = new DataSource(sUrl =>
            {
                if (!File.Exists(sUrl))
                    throw new FileNotFoundException("Store not found: " + sUrl);
                sFile = sUrl;
            });
        }

        public DataSource DataSource { get; }
        public string Name => Path.GetFileNameWithoutExtension(sFile);
        public CDOEXMStoreStatus Status => File.Exists(sFile + ".offline") ? CDOEXMStoreStatus.cdoexmOffline : CDOEXMStoreStatus.cdoexmOnline;
    }

    public class MailboxStoreDBClass : PublicStoreDBClass, MailboxStoreDB
    {
        public int StoreQuota => Quota(0);
        public int OverQuotaLimit => Quota(1);
        public int HardLimit => Quota(2);

        private int Quota(int nIndex)
        {
            string sQuota = sFile + ".quota";
            string[] arrValues = File.Exists(sQuota) ? File.ReadAllText(sQuota).Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
            return arrValues.Length > nIndex ? Convert.ToInt32(arrValues[nIndex]) : -1;
        }
    }
}
