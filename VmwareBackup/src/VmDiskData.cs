using Vim25Api;

namespace VmwareBackup
{
    /// <summary>
    /// Connection, snapshot and state of one VM during a streamed backup. The service and content
    /// are fields because they are handed on by reference.
    /// </summary>
    public class VmDiskData
    {
        public VimService _service;
        public ServiceContent _sic;
        public string ipadress;
        public string username;
        public string password;
        public string port;
        public string vmname;
        public string vmVersion;
        public ManagedObjectReference entityreference;
        public ManagedObjectReference snapshotreference;
        public string snapshotName;
        public bool isSnapshotCreated;
        public bool isSnapshotDeleted;
    }
}
