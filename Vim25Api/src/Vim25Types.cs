// Data types of the vim25 SOAP proxy that the VMware backup code uses (the proxy is not served).
namespace Vim25Api {
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// SelectionSpec carries only a name. TraversalSpec extends it, so any selectSet array can hold
    /// either kind.
    /// </summary>
    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class SelectionSpec : DynamicData {
        public string name { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class TraversalSpec : SelectionSpec {
        public string type { get; set; }
        public string path { get; set; }
        public bool skip { get; set; }
        /// <summary>
        /// XmlSerializer pairs skip with skipSpecified: skip is written only when skipSpecified is
        /// true, and on reading skipSpecified tells whether the element was present. Every
        /// ...Specified member in this file works the same way, which is how false or 0 is told
        /// apart from absent.
        /// </summary>
        public bool skipSpecified { get; set; }
        /// <summary>
        /// selectSet refers back to SelectionSpec, so specs can nest into a tree of any depth.
        /// </summary>
        public SelectionSpec[] selectSet { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class PropertySpec : DynamicData {
        public string type { get; set; }
        public bool all { get; set; }
        public bool allSpecified { get; set; }
        /// <summary>
        /// pathSet names the properties to read for objects of the given type. A null array is
        /// omitted from the XML rather than sent empty.
        /// </summary>
        public string[] pathSet { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class ObjectSpec : DynamicData {
        public ManagedObjectReference obj { get; set; }
        public bool skip { get; set; }
        public bool skipSpecified { get; set; }
        public SelectionSpec[] selectSet { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class PropertyFilterSpec : DynamicData {
        /// <summary>
        /// A filter pairs what to read (propSet) with the objects to start from (objectSet). Both
        /// are arrays, so one filter can cover several types and starting points.
        /// </summary>
        public PropertySpec[] propSet { get; set; }
        public ObjectSpec[] objectSet { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class ObjectContent : DynamicData {
        public ManagedObjectReference obj { get; set; }
        /// <summary>
        /// propSet holds one name/value pair per returned property. Vmware.cs reads values by
        /// property name and casts them, e.g. "name" to string and "runtime.host" to
        /// ManagedObjectReference.
        /// </summary>
        public DynamicProperty[] propSet { get; set; }
    }

    /// <summary>
    /// Unlike its neighbours, DynamicProperty does not derive from DynamicData. val is typed
    /// object, so its runtime type depends on the property and every reader has to cast it.
    /// </summary>
    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class DynamicProperty {
        public string name { get; set; }
        public object val { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class RetrieveOptions : DynamicData {
        /// <summary>
        /// maxObjects is sent only when maxObjectsSpecified is true. Leaving the flag false sends
        /// no limit at all, rather than a limit of 0.
        /// </summary>
        public int maxObjects { get; set; }
        public bool maxObjectsSpecified { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class RetrieveResult : DynamicData {
        /// <summary>
        /// token is kept as an opaque string beside the page of objects it came with.
        /// </summary>
        public string token { get; set; }
        public ObjectContent[] objects { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class AboutInfo : DynamicData {
        public string name { get; set; }
        public string fullName { get; set; }
        public string vendor { get; set; }
        /// <summary>
        /// Vm_backup copies this version of the connected server into VmDiskData.vmVersion and
        /// passes it on to DoBackup. It is therefore the server's version, not the VM's hardware
        /// version.
        /// </summary>
        public string version { get; set; }
        public string build { get; set; }
        public string apiType { get; set; }
        public string apiVersion { get; set; }
        public string instanceUuid { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class ServiceContent : DynamicData {
        /// <summary>
        /// Every member except about is a moref to a service-side object. The instance is filled by
        /// GetVmwareServiceInsance, and Vm_backup reads about from it.
        /// </summary>
        public ManagedObjectReference rootFolder { get; set; }
        public ManagedObjectReference propertyCollector { get; set; }
        public AboutInfo about { get; set; }
        public ManagedObjectReference searchIndex { get; set; }
        public ManagedObjectReference sessionManager { get; set; }
        public ManagedObjectReference virtualDiskManager { get; set; }
        public ManagedObjectReference fileManager { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class UserSession : DynamicData {
        public string key { get; set; }
        public string userName { get; set; }
        public string fullName { get; set; }
        /// <summary>
        /// loginTime is a DateTime without a Specified companion, so it is always present when
        /// serialized.
        /// </summary>
        public DateTime loginTime { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class TaskInfo : DynamicData {
        public string key { get; set; }
        public ManagedObjectReference task { get; set; }
        public string name { get; set; }
        public ManagedObjectReference entity { get; set; }
        public string entityName { get; set; }
        /// <summary>
        /// state ends as success or error. On error, the error member carries the localized fault.
        /// </summary>
        public TaskInfoState state { get; set; }
        public LocalizedMethodFault error { get; set; }
        /// <summary>
        /// result is typed object. For the snapshot task, Vm_backup casts it to
        /// ManagedObjectReference to obtain the new snapshot.
        /// </summary>
        public object result { get; set; }
        public int progress { get; set; }
        /// <summary>
        /// progress can be absent from a task's info; progressSpecified tells whether a value was
        /// read.
        /// </summary>
        public bool progressSpecified { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class NetworkSummary : DynamicData {
        public ManagedObjectReference network { get; set; }
        public string name { get; set; }
        public bool accessible { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class DatastoreSummary : DynamicData {
        public ManagedObjectReference datastore { get; set; }
        public string name { get; set; }
        public string url { get; set; }
        /// <summary>
        /// capacity and freeSpace are 64-bit, so values above int.MaxValue fit.
        /// </summary>
        public long capacity { get; set; }
        public long freeSpace { get; set; }
        public bool accessible { get; set; }
        public string type { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualMachineNetworkInfo : DynamicData {
        public string name { get; set; }
        public NetworkSummary network { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualMachineDatastoreInfo : DynamicData {
        public string name { get; set; }
        public DatastoreSummary datastore { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class ConfigTarget : DynamicData {
        public int numCpus { get; set; }
        /// <summary>
        /// Each network or datastore entry wraps a name plus a full summary object rather than a
        /// bare moref.
        /// </summary>
        public VirtualMachineNetworkInfo[] network { get; set; }
        public VirtualMachineDatastoreInfo[] datastore { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualMachineConfigOption : DynamicData {
        public string version { get; set; }
        public string description { get; set; }
        /// <summary>
        /// defaultDevice is typed VirtualDevice[], so its entries can be any of the device
        /// subclasses below.
        /// </summary>
        public VirtualDevice[] defaultDevice { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class Description : DynamicData {
        public string label { get; set; }
        public string summary { get; set; }
    }

    /// <summary>
    /// The empty base of all device backings. A device's backing member is typed as this class, so
    /// the concrete subclass has to be tested or cast before its members can be read.
    /// </summary>
    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualDeviceBackingInfo : DynamicData {
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualDeviceFileBackingInfo : VirtualDeviceBackingInfo {
        /// <summary>
        /// fileName holds a datastore path such as "[ds1] web/web.vmdk". Vm_backup takes the text
        /// between '[' and ']' as the datastore name ("ds1") and the text after the last '/' as the
        /// disk file name ("web.vmdk").
        /// </summary>
        public string fileName { get; set; }
        public ManagedObjectReference datastore { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualDeviceDeviceBackingInfo : VirtualDeviceBackingInfo {
        public string deviceName { get; set; }
        public bool useAutoDetect { get; set; }
        public bool useAutoDetectSpecified { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualDiskFlatVer2BackingInfo : VirtualDeviceFileBackingInfo {
        public string diskMode { get; set; }
        public bool thinProvisioned { get; set; }
        public bool thinProvisionedSpecified { get; set; }
        public string uuid { get; set; }
        /// <summary>
        /// changeId is what Vm_backup stores per disk key in the [CBT] section of backup.ini. It is
        /// handed to GetIncrementalChanges on the next run.
        /// </summary>
        public string changeId { get; set; }
        /// <summary>
        /// parent has the same type, so backings can form a chain.
        /// </summary>
        public VirtualDiskFlatVer2BackingInfo parent { get; set; }
    }

    /// <summary>
    /// This class and the other empty subclasses below add no members; only the class itself tells
    /// the kinds apart.
    /// </summary>
    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualCdromIsoBackingInfo : VirtualDeviceFileBackingInfo {
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualFloppyDeviceBackingInfo : VirtualDeviceDeviceBackingInfo {
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualEthernetCardNetworkBackingInfo : VirtualDeviceDeviceBackingInfo {
        public ManagedObjectReference network { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualSoundCardDeviceBackingInfo : VirtualDeviceDeviceBackingInfo {
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualDeviceConnectInfo : DynamicData {
        public bool startConnected { get; set; }
        public bool allowGuestControl { get; set; }
        public bool connected { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualDevice : DynamicData {
        /// <summary>
        /// key identifies a device within one VM's configuration. Vm_backup matches a disk across
        /// the pre-snapshot and post-snapshot configs by this key and also uses it as the disk's
        /// [CBT] entry name.
        /// </summary>
        public int key { get; set; }
        public Description deviceInfo { get; set; }
        public VirtualDeviceBackingInfo backing { get; set; }
        public VirtualDeviceConnectInfo connectable { get; set; }
        public int controllerKey { get; set; }
        /// <summary>
        /// controllerKey and unitNumber each have a Specified flag, so a device can be sent without
        /// either.
        /// </summary>
        public bool controllerKeySpecified { get; set; }
        public int unitNumber { get; set; }
        public bool unitNumberSpecified { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualDisk : VirtualDevice {
        public long capacityInKB { get; set; }
        /// <summary>
        /// Vm_backup uses capacityInBytes to set the length of the whole-disk copy and to record
        /// the size under [Disks]; capacityInKB is not read there.
        /// </summary>
        public long capacityInBytes { get; set; }
        public bool capacityInBytesSpecified { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualController : VirtualDevice {
        public int busNumber { get; set; }
        public int[] device { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualIDEController : VirtualController {
    }

    /// <summary>
    /// Vm_backup writes each SCSI controller's runtime class name into backup.ini in device order,
    /// e.g. "SCSI controller 0=ParaVirtualSCSIController". The empty subclasses below therefore
    /// carry the controller model.
    /// </summary>
    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualSCSIController : VirtualController {
        public bool hotAddRemove { get; set; }
        public bool hotAddRemoveSpecified { get; set; }
        /// <summary>
        /// sharedBus has no Specified companion, so it is always written, as noSharing when unset.
        /// </summary>
        public VirtualSCSISharing sharedBus { get; set; }
        public int scsiCtlrUnitNumber { get; set; }
        public bool scsiCtlrUnitNumberSpecified { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class ParaVirtualSCSIController : VirtualSCSIController {
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualBusLogicController : VirtualSCSIController {
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualLsiLogicController : VirtualSCSIController {
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualLsiLogicSASController : VirtualSCSIController {
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualUSBController : VirtualController {
        public bool autoConnectDevices { get; set; }
        public bool autoConnectDevicesSpecified { get; set; }
        public bool ehciEnabled { get; set; }
        public bool ehciEnabledSpecified { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualFloppy : VirtualDevice {
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualCdrom : VirtualDevice {
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualEthernetCard : VirtualDevice {
        public string addressType { get; set; }
        public string macAddress { get; set; }
        public bool wakeOnLanEnabled { get; set; }
        public bool wakeOnLanEnabledSpecified { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualPCNet32 : VirtualEthernetCard {
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualE1000 : VirtualEthernetCard {
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualE1000e : VirtualEthernetCard {
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualVmxnet : VirtualEthernetCard {
    }

    /// <summary>
    /// VirtualVmxnet2 and VirtualVmxnet3 derive from VirtualVmxnet, so a type test against
    /// VirtualVmxnet also matches them.
    /// </summary>
    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualVmxnet2 : VirtualVmxnet {
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualVmxnet3 : VirtualVmxnet {
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualSoundCard : VirtualDevice {
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualHdAudioCard : VirtualSoundCard {
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualMachineVideoCard : VirtualDevice {
        public long videoRamSizeInKB { get; set; }
        public bool videoRamSizeInKBSpecified { get; set; }
        public int numDisplays { get; set; }
        public bool numDisplaysSpecified { get; set; }
        /// <summary>
        /// Unlike the other video options, useAutoDetect has no Specified flag and is always
        /// written.
        /// </summary>
        public bool useAutoDetect { get; set; }
        public bool enable3DSupport { get; set; }
        public bool enable3DSupportSpecified { get; set; }
        public string use3dRenderer { get; set; }
        public long graphicsMemorySizeInKB { get; set; }
        public bool graphicsMemorySizeInKBSpecified { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualMachineFileInfo : DynamicData {
        public string vmPathName { get; set; }
        public string snapshotDirectory { get; set; }
        public string logDirectory { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualDeviceConfigSpec : DynamicData {
        /// <summary>
        /// operation is written only when operationSpecified is true, so a spec that adds a device
        /// has to set both. fileOperation works the same way with its own flag.
        /// </summary>
        public VirtualDeviceConfigSpecOperation operation { get; set; }
        public bool operationSpecified { get; set; }
        public VirtualDeviceConfigSpecFileOperation fileOperation { get; set; }
        public bool fileOperationSpecified { get; set; }
        public VirtualDevice device { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualMachineConfigSpec : DynamicData {
        public string name { get; set; }
        public string version { get; set; }
        public string guestId { get; set; }
        public string annotation { get; set; }
        public VirtualMachineFileInfo files { get; set; }
        public int numCPUs { get; set; }
        public bool numCPUsSpecified { get; set; }
        /// <summary>
        /// memoryMB is a long here but an int in VirtualHardware.
        /// </summary>
        public long memoryMB { get; set; }
        public bool memoryMBSpecified { get; set; }
        public string firmware { get; set; }
        public bool changeTrackingEnabled { get; set; }
        public bool changeTrackingEnabledSpecified { get; set; }
        public VirtualDeviceConfigSpec[] deviceChange { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualHardware : DynamicData {
        /// <summary>
        /// Vm_backup copies numCPU and memoryMB into backup.ini as numcpu and memoryMB.
        /// </summary>
        public int numCPU { get; set; }
        public int memoryMB { get; set; }
        /// <summary>
        /// device holds every device of the VM. Vm_backup filters it with OfType to pick out the
        /// disks and the SCSI controllers.
        /// </summary>
        public VirtualDevice[] device { get; set; }
    }

    /// <summary>
    /// Vm_backup reads this twice. The pre-snapshot copy chooses the disks; the post-snapshot copy
    /// supplies the settings and change ids written to backup.ini.
    /// </summary>
    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualMachineConfigInfo : DynamicData {
        public string name { get; set; }
        public string guestFullName { get; set; }
        public string version { get; set; }
        public string uuid { get; set; }
        public string instanceUuid { get; set; }
        public string guestId { get; set; }
        public string firmware { get; set; }
        public bool template { get; set; }
        public bool changeTrackingEnabled { get; set; }
        public bool changeTrackingEnabledSpecified { get; set; }
        public VirtualMachineFileInfo files { get; set; }
        public VirtualHardware hardware { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualMachineRuntimeInfo : DynamicData {
        /// <summary>
        /// CLONE_MOREF_all reads this moref as "runtime.host" to filter VMs by host name.
        /// </summary>
        public ManagedObjectReference host { get; set; }
        public VirtualMachinePowerState powerState { get; set; }
        public VirtualMachineConnectionState connectionState { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualMachineSnapshotTree : DynamicData {
        public ManagedObjectReference snapshot { get; set; }
        public ManagedObjectReference vm { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public DateTime createTime { get; set; }
        public VirtualMachinePowerState state { get; set; }
        /// <summary>
        /// childSnapshotList makes the tree recursive; rootSnapshotList in
        /// VirtualMachineSnapshotInfo holds the top-level snapshots.
        /// </summary>
        public VirtualMachineSnapshotTree[] childSnapshotList { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VirtualMachineSnapshotInfo : DynamicData {
        public ManagedObjectReference currentSnapshot { get; set; }
        public VirtualMachineSnapshotTree[] rootSnapshotList { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class DiskChangeExtent : DynamicData {
        public long start { get; set; }
        public long length { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class DiskChangeInfo : DynamicData {
        /// <summary>
        /// startOffset and length describe the span that was queried; changedArea lists
        /// start/length extents as longs.
        /// </summary>
        public long startOffset { get; set; }
        public long length { get; set; }
        public DiskChangeExtent[] changedArea { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public enum TaskInfoState {
        queued,
        running,
        success,
        error,
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public enum VirtualSCSISharing {
        noSharing,
        virtualSharing,
        physicalSharing,
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public enum VirtualDeviceConfigSpecOperation {
        /// <summary>
        /// add is member 0, so it is also the value an unset operation holds.
        /// </summary>
        add,
        remove,
        edit,
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public enum VirtualDeviceConfigSpecFileOperation {
        create,
        destroy,
        replace,
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public enum VirtualMachinePowerState {
        /// <summary>
        /// poweredOff is member 0, so it is also the value of an unset power state.
        /// </summary>
        poweredOff,
        poweredOn,
        suspended,
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public enum VirtualMachineConnectionState {
        connected,
        disconnected,
        orphaned,
        inaccessible,
        invalid,
    }

}
