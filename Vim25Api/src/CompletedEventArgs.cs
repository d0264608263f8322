// The completion arguments of the asynchronous vim25 calls that Vim25Api25Reference.cs names.
namespace Vim25Api {
    using System;
    using System.ComponentModel;

    /// <summary>Completion of an asynchronous vim25 call whose reply is one value of type T.</summary>
    public class VimCompletedEventArgs<T> : AsyncCompletedEventArgs {
        /// <summary>
        /// Holds the reply array as passed in. Only its first element is ever read.
        /// </summary>
        private object[] results;

        /// <summary>
        /// Error, cancellation and state go to AsyncCompletedEventArgs, so Error, Cancelled and
        /// UserState stay readable even when Result would throw.
        /// </summary>
        internal VimCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            // The array reference is stored, not copied, so later writes to that array by its
            // creator show up in Result.
            this.results = results;
        }

        /// <summary>
        /// Re-evaluated on every read with no caching. With results = { x } and no error or cancel,
        /// each read returns x cast to T.
        /// </summary>
        public T Result {
            get {
                // Throws TargetInvocationException wrapping the stored exception if there is one,
                // otherwise InvalidOperationException if the call was cancelled. Only a completed,
                // error-free call reaches the read below.
                this.RaiseExceptionIfNecessary();
                // After success the array needs at least one element: a null array throws
                // NullReferenceException and an empty one IndexOutOfRangeException. A null element
                // passes the cast when T is a reference type, and an element of another type
                // throws InvalidCastException.
                return ((T)(this.results[0]));
            }
        }
    }

    public partial class HostVStorageObjectDeleteSnapshot_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// Result hands back results[0] as a ManagedObjectReference. Any other type there throws
        /// InvalidCastException.
        /// </summary>
        internal HostVStorageObjectDeleteSnapshot_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class HostVStorageObjectRetrieveSnapshotInfoCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Typed as object, so Result never fails a cast, and the caller converts the reply itself.
        /// </summary>
        internal HostVStorageObjectRetrieveSnapshotInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class HostVStorageObjectRevert_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// Internal, so only code inside this assembly builds it. All four arguments pass to the
        /// base unchanged.
        /// </summary>
        internal HostVStorageObjectRevert_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class HttpNfcLeaseGetManifestCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// After a failed call, reading Result throws TargetInvocationException wrapping the stored
        /// exception instead of returning the reply.
        /// </summary>
        internal HttpNfcLeaseGetManifestCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class HttpNfcLeasePullFromUrls_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// A null first element reaches the caller as a null ManagedObjectReference rather than as
        /// an error.
        /// </summary>
        internal HttpNfcLeasePullFromUrls_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class ImpersonateUserCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// UserState returns the userState given here unchanged, whether the call succeeded, failed
        /// or was cancelled.
        /// </summary>
        internal ImpersonateUserCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class ImportCertificateForCAM_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// With cancelled true and no exception, Result throws InvalidOperationException instead of
        /// casting the reply.
        /// </summary>
        internal ImportCertificateForCAM_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class ImportVAppCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Result returns the first element as object, so the reply's real type matters only where
        /// the caller casts it.
        /// </summary>
        internal ImportVAppCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class InflateDisk_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// Each read of Result repeats the checks and the cast. Nothing is cached.
        /// </summary>
        internal InflateDisk_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class InflateVirtualDisk_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// Error and Cancelled come from the base, so they can be checked before Result is touched,
        /// without any throw.
        /// </summary>
        internal InflateVirtualDisk_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class InitializeDisks_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// The results array is kept by reference, so later writes to it by its creator change what
        /// Result returns.
        /// </summary>
        internal InitializeDisks_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class InitiateFileTransferFromGuestCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Only results[0] is read, so any extra elements in the array are ignored.
        /// </summary>
        internal InitiateFileTransferFromGuestCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class InitiateFileTransferToGuestCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// A reply of any type passes through Result, because the cast to object cannot fail.
        /// </summary>
        internal InitiateFileTransferToGuestCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class InstallHostPatchV2_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// With results = { r } and no error or cancel, Result returns r as a
        /// ManagedObjectReference.
        /// </summary>
        internal InstallHostPatchV2_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class InstallHostPatch_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// When an exception is given, Result throws TargetInvocationException even if cancelled is
        /// also true, since the error is checked first.
        /// </summary>
        internal InstallHostPatch_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class InstallIoFilter_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// An empty results array makes Result throw IndexOutOfRangeException once the call has
        /// succeeded.
        /// </summary>
        internal InstallIoFilter_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class InstantClone_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// A null results array with no error or cancel makes Result throw NullReferenceException.
        /// </summary>
        internal InstantClone_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class IsSharedGraphicsActiveCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Result is typed object, so a value-type reply arrives boxed and the caller unboxes it.
        /// </summary>
        internal IsSharedGraphicsActiveCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class JoinDomainWithCAM_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// Everything goes straight to VimCompletedEventArgs, which supplies the typed Result.
        /// </summary>
        internal JoinDomainWithCAM_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class JoinDomain_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// If results[0] is not a ManagedObjectReference, the InvalidCastException surfaces when
        /// Result is read, not here.
        /// </summary>
        internal JoinDomain_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class LeaveCurrentDomain_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// Cancelled is true only when true was passed here, and Result then throws
        /// InvalidOperationException.
        /// </summary>
        internal LeaveCurrentDomain_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class ListCACertificateRevocationListsCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Result returns the stored first element untouched. With results = { null } it returns
        /// null.
        /// </summary>
        internal ListCACertificateRevocationListsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class ListCACertificatesCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Because the constructor is internal, outside code receives these arguments but cannot
        /// call it.
        /// </summary>
        internal ListCACertificatesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class ListFilesInGuestCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Result yields object, so a mismatched cast fails in the caller's own code.
        /// </summary>
        internal ListFilesInGuestCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class ListGuestAliasesCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// The exception passed here is the one TargetInvocationException wraps when Result is
        /// read.
        /// </summary>
        internal ListGuestAliasesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class ListGuestMappedAliasesCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Nothing is checked at construction. A bad results array fails only once Result is read.
        /// </summary>
        internal ListGuestMappedAliasesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class ListKeysCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Reading UserState or Error never throws, unlike reading Result.
        /// </summary>
        internal ListKeysCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class ListKmipServersCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// The cast to object always succeeds, so only a failure, a cancel, or a null or empty
        /// array makes Result throw.
        /// </summary>
        internal ListKmipServersCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class ListProcessesInGuestCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Result gives back results[0] as object with no conversion.
        /// </summary>
        internal ListProcessesInGuestCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class ListRegistryKeysInGuestCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// The stored array is not copied, so the first element Result returns is whatever the
        /// array holds at read time.
        /// </summary>
        internal ListRegistryKeysInGuestCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class ListRegistryValuesInGuestCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Error holds the exception passed here, or null when the call succeeded.
        /// </summary>
        internal ListRegistryValuesInGuestCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class ListSmartCardTrustAnchorsCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// With no error and cancelled false, Result simply returns results[0].
        /// </summary>
        internal ListSmartCardTrustAnchorsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class ListTagsAttachedToVStorageObjectCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Result is typed object, so callers cast it to the type they expect.
        /// </summary>
        internal ListTagsAttachedToVStorageObjectCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class ListVStorageObjectCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// A null reply element comes back from Result as null without throwing.
        /// </summary>
        internal ListVStorageObjectCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class ListVStorageObjectsAttachedToTagCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Construction forwards everything to the generic base, which provides Result.
        /// </summary>
        internal ListVStorageObjectsAttachedToTagCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class LoginBySSPICompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Result throws TargetInvocationException when an exception was passed, so checking Error
        /// first avoids the throw.
        /// </summary>
        internal LoginBySSPICompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class LoginByTokenCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// UserState hands back the object given here, which lets a handler match this completion
        /// to the call that started it.
        /// </summary>
        internal LoginByTokenCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class LoginCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Result returns results[0] as object. A cancel makes it throw InvalidOperationException
        /// instead.
        /// </summary>
        internal LoginCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class LoginExtensionByCertificateCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Only the first element of results counts toward Result.
        /// </summary>
        internal LoginExtensionByCertificateCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class LoginExtensionBySubjectNameCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Result never throws InvalidCastException, because T is object.
        /// </summary>
        internal LoginExtensionBySubjectNameCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class LookupDvPortGroupCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// With results = { x } and no error, Result returns x unchanged.
        /// </summary>
        internal LookupDvPortGroupCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class LookupVmOverheadMemoryCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// A value-type reply arrives boxed in object and must be unboxed to its exact type by the
        /// caller.
        /// </summary>
        internal LookupVmOverheadMemoryCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class MakePrimaryVM_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// Result casts results[0] to ManagedObjectReference, and a null element yields null.
        /// </summary>
        internal MakePrimaryVM_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class MarkAsLocal_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// Reading Result after a cancel throws InvalidOperationException, not a cast exception.
        /// </summary>
        internal MarkAsLocal_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class MarkAsNonLocal_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// An error passed here wins over the reply, and Result throws TargetInvocationException.
        /// </summary>
        internal MarkAsNonLocal_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class MarkAsNonSsd_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// Result repeats the error check on every read, so it throws the same way each time.
        /// </summary>
        internal MarkAsNonSsd_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class MarkAsSsd_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// An element that is not a ManagedObjectReference makes Result throw InvalidCastException.
        /// </summary>
        internal MarkAsSsd_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class MergeDvs_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// Internal construction: all four arguments go unchanged to the generic base.
        /// </summary>
        internal MergeDvs_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class MigrateVM_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// Once no error or cancel is recorded, Result returns the first element typed as
        /// ManagedObjectReference.
        /// </summary>
        internal MigrateVM_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class ModifyListViewCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Result hands back the stored element as object without any check on its type.
        /// </summary>
        internal ModifyListViewCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class MountVmfsVolumeEx_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// An empty reply array makes Result throw IndexOutOfRangeException after a successful
        /// call.
        /// </summary>
        internal MountVmfsVolumeEx_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class MoveDVPort_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// Cancelled, Error and UserState are the base's values and stay readable when Result
        /// throws.
        /// </summary>
        internal MoveDVPort_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class MoveDatastoreFile_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// With results = { r }, where r is a ManagedObjectReference, Result returns r.
        /// </summary>
        internal MoveDatastoreFile_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class MoveHostInto_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// A null results array makes Result throw NullReferenceException once the call has
        /// succeeded.
        /// </summary>
        internal MoveHostInto_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class MoveIntoFolder_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// The array reference is kept, and its first element is read only when Result is read.
        /// </summary>
        internal MoveIntoFolder_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class MoveInto_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// Result throws before casting whenever an error or a cancel was recorded.
        /// </summary>
        internal MoveInto_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class MoveVirtualDisk_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// Result yields a ManagedObjectReference, or null when the first element is null.
        /// </summary>
        internal MoveVirtualDisk_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class OpenInventoryViewFolderCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Result is typed object, so any reply type comes through and the caller decides how to
        /// read it.
        /// </summary>
        internal OpenInventoryViewFolderCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class ParseDescriptorCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Reading Result after a failed call throws TargetInvocationException wrapping the passed
        /// exception.
        /// </summary>
        internal ParseDescriptorCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class PerformDvsProductSpecOperation_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// The cast to ManagedObjectReference happens on each read of Result, not at construction.
        /// </summary>
        internal PerformDvsProductSpecOperation_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class PerformVsanUpgradePreflightCheckCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Result returns results[0] as object, and extra elements are not used.
        /// </summary>
        internal PerformVsanUpgradePreflightCheckCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class PerformVsanUpgrade_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// A cancelled call makes Result throw InvalidOperationException rather than return a
        /// reference.
        /// </summary>
        internal PerformVsanUpgrade_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class PlaceVmCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Apart from a null or empty array, only the error and cancel checks can make Result
        /// throw.
        /// </summary>
        internal PlaceVmCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class PowerDownHostToStandBy_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// Result reads results[0] and casts it to ManagedObjectReference only after the base's
        /// checks pass.
        /// </summary>
        internal PowerDownHostToStandBy_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class PowerOffVApp_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// Passing both an exception and cancelled true yields TargetInvocationException from
        /// Result, since the error is checked first.
        /// </summary>
        internal PowerOffVApp_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class PowerOffVM_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// Result returns null for a null first element, since a null reference casts without
        /// error.
        /// </summary>
        internal PowerOffVM_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class PowerOnMultiVM_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// Nothing is validated here. A wrong element type shows up as InvalidCastException from
        /// Result.
        /// </summary>
        internal PowerOnMultiVM_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class PowerOnVApp_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// UserState returns the userState given here, whatever the outcome.
        /// </summary>
        internal PowerOnVApp_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class PowerOnVM_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// Error is null after success, and Result then returns the first element as a
        /// ManagedObjectReference.
        /// </summary>
        internal PowerOnVM_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class PowerUpHostFromStandBy_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// The array is held by reference, not copied, so Result reflects the element at read time.
        /// </summary>
        internal PowerUpHostFromStandBy_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class PromoteDisks_TaskCompletedEventArgs : VimCompletedEventArgs<ManagedObjectReference> {
        /// <summary>
        /// Result throws IndexOutOfRangeException when a successful call supplied an empty array.
        /// </summary>
        internal PromoteDisks_TaskCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class PutUsbScanCodesCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Result is typed object and returns results[0] with no conversion.
        /// </summary>
        internal PutUsbScanCodesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class QueryAnswerFileStatusCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Check Error before reading Result, because a recorded exception makes Result throw
        /// TargetInvocationException.
        /// </summary>
        internal QueryAnswerFileStatusCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class QueryAssignedLicensesCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// The cast to object cannot fail, so a type mismatch shows up in the caller's own cast.
        /// </summary>
        internal QueryAssignedLicensesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class QueryAvailableDisksForVmfsCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// With results = { x }, no error and no cancel, Result returns x.
        /// </summary>
        internal QueryAvailableDisksForVmfsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class QueryAvailableDvsSpecCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Result returns null when the first element is null.
        /// </summary>
        internal QueryAvailableDvsSpecCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class QueryAvailablePartitionCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Cancelled reflects the flag passed here, and true makes Result throw
        /// InvalidOperationException.
        /// </summary>
        internal QueryAvailablePartitionCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class QueryAvailablePerfMetricCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Only results[0] reaches Result, and any further elements are ignored.
        /// </summary>
        internal QueryAvailablePerfMetricCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class QueryAvailableSsdsCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// A null results array makes Result throw NullReferenceException after the checks pass.
        /// </summary>
        internal QueryAvailableSsdsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class QueryAvailableTimeZonesCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Result never throws InvalidCastException, because T is object.
        /// </summary>
        internal QueryAvailableTimeZonesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class QueryBootDevicesCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// UserState, Error and Cancelled can be read without any exception, unlike Result.
        /// </summary>
        internal QueryBootDevicesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class QueryBoundVnicsCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Result returns the stored element as object, and value types arrive boxed.
        /// </summary>
        internal QueryBoundVnicsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class QueryCandidateNicsCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Every read of Result reruns the error and cancel checks before returning the element.
        /// </summary>
        internal QueryCandidateNicsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class QueryChangedDiskAreasCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Construction only forwards the arguments, so problems with the array surface when Result
        /// is read.
        /// </summary>
        internal QueryChangedDiskAreasCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class QueryCmmdsCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Result throws TargetInvocationException wrapping the passed exception when one is given.
        /// </summary>
        internal QueryCmmdsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class QueryCompatibleHostForExistingDvsCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Result gives results[0] as object, so the caller must cast it to its expected type.
        /// </summary>
        internal QueryCompatibleHostForExistingDvsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class QueryCompatibleHostForNewDvsCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// An empty results array makes Result throw IndexOutOfRangeException once the call has
        /// succeeded.
        /// </summary>
        internal QueryCompatibleHostForNewDvsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class QueryComplianceStatusCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Cancelled true with no exception makes Result throw InvalidOperationException.
        /// </summary>
        internal QueryComplianceStatusCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class QueryConfigOptionCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// The array is not copied, so writes to it after construction change what Result returns.
        /// </summary>
        internal QueryConfigOptionCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class QueryConfigOptionDescriptorCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// With results = { null } and no error, Result returns null.
        /// </summary>
        internal QueryConfigOptionDescriptorCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class QueryConfigOptionExCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Result performs no type check on the reply, since T is object.
        /// </summary>
        internal QueryConfigOptionExCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class QueryConfigTargetCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Internal, so only code in this assembly calls it, and it passes the arguments to the
        /// base as given.
        /// </summary>
        internal QueryConfigTargetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class QueryConfiguredModuleOptionStringCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Error is the passed exception or null. Result throws only when Error is non-null or the
        /// call was cancelled.
        /// </summary>
        internal QueryConfiguredModuleOptionStringCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class QueryConnectionInfoCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Result returns the first element as object, unchanged.
        /// </summary>
        internal QueryConnectionInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class QueryConnectionInfoViaSpecCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// A boxed reply must be unboxed by the caller to its exact type.
        /// </summary>
        internal QueryConnectionInfoViaSpecCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class QueryDatastorePerformanceSummaryCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Reading Result repeats the checks each time and never caches the reply.
        /// </summary>
        internal QueryDatastorePerformanceSummaryCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class QueryDateTimeCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Result returns results[0] as object, and a value-type reply arrives boxed.
        /// </summary>
        internal QueryDateTimeCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class QueryDescriptionsCompletedEventArgs : VimCompletedEventArgs<object> {
        /// <summary>
        /// Only results[0] is read, and Result throws first if an error or a cancel was recorded.
        /// </summary>
        internal QueryDescriptionsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
}
