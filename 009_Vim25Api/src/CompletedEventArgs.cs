// The completion arguments of the asynchronous vim25 calls that Vim25Api25Reference.cs names.
namespace Vim25Api {
    using System;
    using System.ComponentModel;

    public partial class HostVStorageObjectDeleteSnapshot_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal HostVStorageObjectDeleteSnapshot_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class HostVStorageObjectRetrieveSnapshotInfoCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal HostVStorageObjectRetrieveSnapshotInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class HostVStorageObjectRevert_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal HostVStorageObjectRevert_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class HttpNfcLeaseGetManifestCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal HttpNfcLeaseGetManifestCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class HttpNfcLeasePullFromUrls_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal HttpNfcLeasePullFromUrls_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class ImpersonateUserCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal ImpersonateUserCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class ImportCertificateForCAM_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal ImportCertificateForCAM_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class ImportVAppCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal ImportVAppCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class InflateDisk_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal InflateDisk_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class InflateVirtualDisk_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal InflateVirtualDisk_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class InitializeDisks_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal InitializeDisks_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class InitiateFileTransferFromGuestCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal InitiateFileTransferFromGuestCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class InitiateFileTransferToGuestCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal InitiateFileTransferToGuestCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class InstallHostPatchV2_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal InstallHostPatchV2_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class InstallHostPatch_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal InstallHostPatch_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class InstallIoFilter_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal InstallIoFilter_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class InstantClone_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal InstantClone_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class IsSharedGraphicsActiveCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal IsSharedGraphicsActiveCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class JoinDomainWithCAM_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal JoinDomainWithCAM_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class JoinDomain_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal JoinDomain_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class LeaveCurrentDomain_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal LeaveCurrentDomain_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class ListCACertificateRevocationListsCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal ListCACertificateRevocationListsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class ListCACertificatesCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal ListCACertificatesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class ListFilesInGuestCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal ListFilesInGuestCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class ListGuestAliasesCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal ListGuestAliasesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class ListGuestMappedAliasesCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal ListGuestMappedAliasesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class ListKeysCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal ListKeysCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class ListKmipServersCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal ListKmipServersCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class ListProcessesInGuestCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal ListProcessesInGuestCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class ListRegistryKeysInGuestCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal ListRegistryKeysInGuestCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class ListRegistryValuesInGuestCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal ListRegistryValuesInGuestCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class ListSmartCardTrustAnchorsCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal ListSmartCardTrustAnchorsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class ListTagsAttachedToVStorageObjectCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal ListTagsAttachedToVStorageObjectCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class ListVStorageObjectCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal ListVStorageObjectCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class ListVStorageObjectsAttachedToTagCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal ListVStorageObjectsAttachedToTagCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class LoginBySSPICompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal LoginBySSPICompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class LoginByTokenCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal LoginByTokenCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class LoginCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal LoginCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class LoginExtensionByCertificateCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal LoginExtensionByCertificateCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class LoginExtensionBySubjectNameCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal LoginExtensionBySubjectNameCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class LookupDvPortGroupCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal LookupDvPortGroupCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class LookupVmOverheadMemoryCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal LookupVmOverheadMemoryCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class MakePrimaryVM_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal MakePrimaryVM_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class MarkAsLocal_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal MarkAsLocal_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class MarkAsNonLocal_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal MarkAsNonLocal_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class MarkAsNonSsd_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal MarkAsNonSsd_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class MarkAsSsd_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal MarkAsSsd_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class MergeDvs_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal MergeDvs_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class MigrateVM_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal MigrateVM_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class ModifyListViewCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal ModifyListViewCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class MountVmfsVolumeEx_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal MountVmfsVolumeEx_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class MoveDVPort_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal MoveDVPort_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class MoveDatastoreFile_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal MoveDatastoreFile_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class MoveHostInto_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal MoveHostInto_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class MoveIntoFolder_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal MoveIntoFolder_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class MoveInto_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal MoveInto_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class MoveVirtualDisk_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal MoveVirtualDisk_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class OpenInventoryViewFolderCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal OpenInventoryViewFolderCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class ParseDescriptorCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal ParseDescriptorCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class PerformDvsProductSpecOperation_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal PerformDvsProductSpecOperation_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class PerformVsanUpgradePreflightCheckCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal PerformVsanUpgradePreflightCheckCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class PerformVsanUpgrade_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal PerformVsanUpgrade_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class PlaceVmCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal PlaceVmCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class PowerDownHostToStandBy_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal PowerDownHostToStandBy_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class PowerOffVApp_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal PowerOffVApp_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class PowerOffVM_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal PowerOffVM_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class PowerOnMultiVM_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal PowerOnMultiVM_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class PowerOnVApp_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal PowerOnVApp_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class PowerOnVM_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal PowerOnVM_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class PowerUpHostFromStandBy_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal PowerUpHostFromStandBy_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class PromoteDisks_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal PromoteDisks_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public ManagedObjectReference Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ManagedObjectReference)(this.results[0]));
            }
        }
    }

    public partial class PutUsbScanCodesCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal PutUsbScanCodesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class QueryAnswerFileStatusCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal QueryAnswerFileStatusCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class QueryAssignedLicensesCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal QueryAssignedLicensesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class QueryAvailableDisksForVmfsCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal QueryAvailableDisksForVmfsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class QueryAvailableDvsSpecCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal QueryAvailableDvsSpecCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class QueryAvailablePartitionCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal QueryAvailablePartitionCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class QueryAvailablePerfMetricCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal QueryAvailablePerfMetricCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class QueryAvailableSsdsCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal QueryAvailableSsdsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class QueryAvailableTimeZonesCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal QueryAvailableTimeZonesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class QueryBootDevicesCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal QueryBootDevicesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class QueryBoundVnicsCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal QueryBoundVnicsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class QueryCandidateNicsCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal QueryCandidateNicsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class QueryChangedDiskAreasCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal QueryChangedDiskAreasCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class QueryCmmdsCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal QueryCmmdsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class QueryCompatibleHostForExistingDvsCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal QueryCompatibleHostForExistingDvsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class QueryCompatibleHostForNewDvsCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal QueryCompatibleHostForNewDvsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class QueryComplianceStatusCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal QueryComplianceStatusCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class QueryConfigOptionCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal QueryConfigOptionCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class QueryConfigOptionDescriptorCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal QueryConfigOptionDescriptorCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class QueryConfigOptionExCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal QueryConfigOptionExCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class QueryConfigTargetCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal QueryConfigTargetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class QueryConfiguredModuleOptionStringCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal QueryConfiguredModuleOptionStringCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class QueryConnectionInfoCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal QueryConnectionInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class QueryConnectionInfoViaSpecCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal QueryConnectionInfoViaSpecCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class QueryDatastorePerformanceSummaryCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal QueryDatastorePerformanceSummaryCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class QueryDateTimeCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal QueryDateTimeCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

    public partial class QueryDescriptionsCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal QueryDescriptionsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }

}