/*
 * Declares completion-callback delegate types and XML-serializable enumerations in the urn:vim25
 * namespace, with no fields, methods or shared state among them. Every delegate here returns void
 * and takes an object sender plus one event-arguments object, so a caller attaches a matching
 * method and receives the outcome when an asynchronous call finishes. Every enumeration carries
 * XmlTypeAttribute for urn:vim25, so XmlSerializer writes and reads its values as member names in
 * that namespace. Nothing here imposes an order of calls; the types only fix the shapes that other
 * code must match.
 */
namespace Vim25Api {
    /// <summary>
    /// Any void method with the parameters (object,
    /// HostVStorageObjectDeleteSnapshot_TaskCompletedEventArgs) can be wrapped in this delegate;
    /// because the sender is typed as object, a handler needs a cast to reach the object that
    /// raised the completion.
    /// </summary>
    public delegate void HostVStorageObjectDeleteSnapshot_TaskCompletedEventHandler(object sender, HostVStorageObjectDeleteSnapshot_TaskCompletedEventArgs e);
    
    public delegate void HostVStorageObjectRetrieveSnapshotInfoCompletedEventHandler(object sender, HostVStorageObjectRetrieveSnapshotInfoCompletedEventArgs e);
    
    public delegate void HostVStorageObjectRevert_TaskCompletedEventHandler(object sender, HostVStorageObjectRevert_TaskCompletedEventArgs e);
    
    /// <summary>
    /// The argument is the plain AsyncCompletedEventArgs, which exposes only Error, Cancelled and
    /// UserState, so the handler gets no return value and should check Error and Cancelled before
    /// treating the call as successful.
    /// </summary>
    public delegate void HttpNfcLeaseAbortCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    /// <summary>
    /// This has the same parameter list as the Abort handler above yet is a separate delegate type:
    /// one method can be bound to both, but an instance of one cannot be assigned where the other
    /// is expected without wrapping it in a new delegate.
    /// </summary>
    public delegate void HttpNfcLeaseCompleteCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    /// <summary>
    /// Unlike the neighbouring lease handlers that take the base AsyncCompletedEventArgs, this one
    /// receives a dedicated HttpNfcLeaseGetManifestCompletedEventArgs, so any data beyond success
    /// or failure must come through that type.
    /// </summary>
    public delegate void HttpNfcLeaseGetManifestCompletedEventHandler(object sender, HttpNfcLeaseGetManifestCompletedEventArgs e);
    
    public delegate void HttpNfcLeaseProgressCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    /// <summary>
    /// Delegates are multicast, so several handlers combined with += each run in turn when an event
    /// of this type is raised; an exception thrown by one handler stops the later ones from
    /// running.
    /// </summary>
    public delegate void HttpNfcLeasePullFromUrls_TaskCompletedEventHandler(object sender, HttpNfcLeasePullFromUrls_TaskCompletedEventArgs e);
    
    public delegate void HttpNfcLeaseSetManifestChecksumTypeCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    public delegate void ImpersonateUserCompletedEventHandler(object sender, ImpersonateUserCompletedEventArgs e);
    
    public delegate void ImportCertificateForCAM_TaskCompletedEventHandler(object sender, ImportCertificateForCAM_TaskCompletedEventArgs e);
    
    /// <summary>
    /// With only the base argument type, UserState is the one field that can tell two overlapping
    /// completions of this call apart, since no result travels with it.
    /// </summary>
    public delegate void ImportUnmanagedSnapshotCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    public delegate void ImportVAppCompletedEventHandler(object sender, ImportVAppCompletedEventArgs e);
    
    public delegate void InflateDisk_TaskCompletedEventHandler(object sender, InflateDisk_TaskCompletedEventArgs e);
    
    public delegate void InflateVirtualDisk_TaskCompletedEventHandler(object sender, InflateVirtualDisk_TaskCompletedEventArgs e);
    
    public delegate void InitializeDisks_TaskCompletedEventHandler(object sender, InitializeDisks_TaskCompletedEventArgs e);
    
    public delegate void InitiateFileTransferFromGuestCompletedEventHandler(object sender, InitiateFileTransferFromGuestCompletedEventArgs e);
    
    public delegate void InitiateFileTransferToGuestCompletedEventHandler(object sender, InitiateFileTransferToGuestCompletedEventArgs e);
    
    /// <summary>
    /// InstallHostPatchV2_Task and InstallHostPatch_Task each take their own argument type, so a
    /// handler written for one does not match the other's signature and cannot be attached to both.
    /// </summary>
    public delegate void InstallHostPatchV2_TaskCompletedEventHandler(object sender, InstallHostPatchV2_TaskCompletedEventArgs e);
    
    public delegate void InstallHostPatch_TaskCompletedEventHandler(object sender, InstallHostPatch_TaskCompletedEventArgs e);
    
    public delegate void InstallIoFilter_TaskCompletedEventHandler(object sender, InstallIoFilter_TaskCompletedEventArgs e);
    
    /// <summary>
    /// InstallServerCertificate and InstallSmartCardTrustAnchor both complete with the base
    /// arguments, so a handler for either learns only whether the call failed or was cancelled.
    /// </summary>
    public delegate void InstallServerCertificateCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    public delegate void InstallSmartCardTrustAnchorCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    public delegate void InstantClone_TaskCompletedEventHandler(object sender, InstantClone_TaskCompletedEventArgs e);
    
    public delegate void IsSharedGraphicsActiveCompletedEventHandler(object sender, IsSharedGraphicsActiveCompletedEventArgs e);
    
    public delegate void JoinDomainWithCAM_TaskCompletedEventHandler(object sender, JoinDomainWithCAM_TaskCompletedEventArgs e);
    
    public delegate void JoinDomain_TaskCompletedEventHandler(object sender, JoinDomain_TaskCompletedEventArgs e);
    
    /// <summary>
    /// SerializableAttribute marks the type for runtime serialization formatters, while
    /// XmlTypeAttribute places it in the urn:vim25 XML namespace for XmlSerializer, which writes
    /// each value as the member's identifier text.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public enum LatencySensitivitySensitivityLevel {
        
        /// <summary>
        /// No explicit values are assigned, so members number from zero in declaration order: low
        /// 0, normal 1, medium 2, high 3, custom 4. Comparing two levels by integer therefore ranks
        /// normal below medium, and default(LatencySensitivitySensitivityLevel) is low.
        /// </summary>
        low,
        
        normal,
        
        medium,
        
        high,
        
        /// <summary>
        /// Member names are lowercase because XmlSerializer uses each identifier as its XML text;
        /// renaming or recasing a member changes what is written and makes documents holding the
        /// old text fail to deserialize. Inserting a member mid-list shifts the integers of those
        /// after it, which matters to code that stores or casts the numbers.
        /// </summary>
        custom,
    }
    
    public delegate void LeaveCurrentDomain_TaskCompletedEventHandler(object sender, LeaveCurrentDomain_TaskCompletedEventArgs e);
    
    /// <summary>
    /// A text value that does not match enabled, disabled or optional exactly, case included, makes
    /// XmlSerializer throw InvalidOperationException while deserializing instead of falling back to
    /// some member.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public enum LicenseFeatureInfoState {
        
        enabled,
        
        disabled,
        
        optional,
    }
    
    /// <summary>
    /// Values run initializing 0, normal 1, marginal 2, fault 3, so a LicenseManagerState field
    /// that was never assigned reads as initializing rather than normal.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public enum LicenseManagerState {
        
        initializing,
        
        normal,
        
        marginal,
        
        fault,
    }
    
    /// <summary>
    /// notUsed is member 0, so it is the default; licensed is 3, and integer order puts noLicense
    /// (1) and unlicensedUse (2) between them.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public enum LicenseReservationInfoState {
        
        notUsed,
        
        noLicense,
        
        unlicensedUse,
        
        licensed,
    }
    
    public delegate void ListCACertificateRevocationListsCompletedEventHandler(object sender, ListCACertificateRevocationListsCompletedEventArgs e);
    
    public delegate void ListCACertificatesCompletedEventHandler(object sender, ListCACertificatesCompletedEventArgs e);
    
    public delegate void ListFilesInGuestCompletedEventHandler(object sender, ListFilesInGuestCompletedEventArgs e);
    
    public delegate void ListGuestAliasesCompletedEventHandler(object sender, ListGuestAliasesCompletedEventArgs e);
    
    public delegate void ListGuestMappedAliasesCompletedEventHandler(object sender, ListGuestMappedAliasesCompletedEventArgs e);
    
    public delegate void ListKeysCompletedEventHandler(object sender, ListKeysCompletedEventArgs e);
    
    public delegate void ListKmipServersCompletedEventHandler(object sender, ListKmipServersCompletedEventArgs e);
    
    public delegate void ListProcessesInGuestCompletedEventHandler(object sender, ListProcessesInGuestCompletedEventArgs e);
    
    public delegate void ListRegistryKeysInGuestCompletedEventHandler(object sender, ListRegistryKeysInGuestCompletedEventArgs e);
    
    public delegate void ListRegistryValuesInGuestCompletedEventHandler(object sender, ListRegistryValuesInGuestCompletedEventArgs e);
    
    public delegate void ListSmartCardTrustAnchorsCompletedEventHandler(object sender, ListSmartCardTrustAnchorsCompletedEventArgs e);
    
    public delegate void ListTagsAttachedToVStorageObjectCompletedEventHandler(object sender, ListTagsAttachedToVStorageObjectCompletedEventArgs e);
    
    public delegate void ListVStorageObjectCompletedEventHandler(object sender, ListVStorageObjectCompletedEventArgs e);
    
    public delegate void ListVStorageObjectsAttachedToTagCompletedEventHandler(object sender, ListVStorageObjectsAttachedToTagCompletedEventArgs e);
    
    /// <summary>
    /// LogUserEvent completes with the base arguments only, so a handler can detect failure or
    /// cancellation but receives no value back.
    /// </summary>
    public delegate void LogUserEventCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    /// <summary>
    /// The five login handlers here (SSPI, token, plain, extension by certificate, extension by
    /// subject name) each take a distinct argument type, so one method cannot serve them all unless
    /// it accepts a common base of those types.
    /// </summary>
    public delegate void LoginBySSPICompletedEventHandler(object sender, LoginBySSPICompletedEventArgs e);
    
    public delegate void LoginByTokenCompletedEventHandler(object sender, LoginByTokenCompletedEventArgs e);
    
    public delegate void LoginCompletedEventHandler(object sender, LoginCompletedEventArgs e);
    
    public delegate void LoginExtensionByCertificateCompletedEventHandler(object sender, LoginExtensionByCertificateCompletedEventArgs e);
    
    public delegate void LoginExtensionBySubjectNameCompletedEventHandler(object sender, LoginExtensionBySubjectNameCompletedEventArgs e);
    
    /// <summary>
    /// Logout, unlike the login handlers above, uses the base AsyncCompletedEventArgs, so its
    /// completion reports only Error, Cancelled and UserState.
    /// </summary>
    public delegate void LogoutCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    public delegate void LookupDvPortGroupCompletedEventHandler(object sender, LookupDvPortGroupCompletedEventArgs e);
    
    public delegate void LookupVmOverheadMemoryCompletedEventHandler(object sender, LookupVmOverheadMemoryCompletedEventArgs e);
    
    public delegate void MakeDirectoryCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    public delegate void MakeDirectoryInGuestCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    public delegate void MakePrimaryVM_TaskCompletedEventHandler(object sender, MakePrimaryVM_TaskCompletedEventArgs e);
    
    /// <summary>
    /// Members number gray 0, green 1, yellow 2, red 3, so an unassigned ManagedEntityStatus is
    /// gray and integer comparison orders the colours as listed.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public enum ManagedEntityStatus {
        
        gray,
        
        green,
        
        yellow,
        
        red,
    }
    
    public delegate void MarkAsLocal_TaskCompletedEventHandler(object sender, MarkAsLocal_TaskCompletedEventArgs e);
    
    public delegate void MarkAsNonLocal_TaskCompletedEventHandler(object sender, MarkAsNonLocal_TaskCompletedEventArgs e);
    
    public delegate void MarkAsNonSsd_TaskCompletedEventHandler(object sender, MarkAsNonSsd_TaskCompletedEventArgs e);
    
    public delegate void MarkAsSsd_TaskCompletedEventHandler(object sender, MarkAsSsd_TaskCompletedEventArgs e);
    
    /// <summary>
    /// MarkAsTemplate, MarkAsVirtualMachine, MarkDefault and MarkForRemoval complete with the base
    /// arguments, whereas the MarkAsLocal, MarkAsNonLocal, MarkAsSsd and MarkAsNonSsd handlers
    /// above take their own typed arguments.
    /// </summary>
    public delegate void MarkAsTemplateCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    public delegate void MarkAsVirtualMachineCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    public delegate void MarkDefaultCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    public delegate void MarkForRemovalCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    public delegate void MergeDvs_TaskCompletedEventHandler(object sender, MergeDvs_TaskCompletedEventArgs e);
    
    public delegate void MergePermissionsCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    /// <summary>
    /// Only two members exist and isAbove is 0, so an unassigned MetricAlarmOperator means isAbove;
    /// there is no member for no operator.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public enum MetricAlarmOperator {
        
        isAbove,
        
        isBelow,
    }
    
    public delegate void MigrateVM_TaskCompletedEventHandler(object sender, MigrateVM_TaskCompletedEventArgs e);
    
    public delegate void ModifyListViewCompletedEventHandler(object sender, ModifyListViewCompletedEventArgs e);
    
    public delegate void MountToolsInstallerCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    public delegate void MountVffsVolumeCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    public delegate void MountVmfsVolumeCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    public delegate void MountVmfsVolumeEx_TaskCompletedEventHandler(object sender, MountVmfsVolumeEx_TaskCompletedEventArgs e);
    
    public delegate void MoveDVPort_TaskCompletedEventHandler(object sender, MoveDVPort_TaskCompletedEventArgs e);
    
    public delegate void MoveDatastoreFile_TaskCompletedEventHandler(object sender, MoveDatastoreFile_TaskCompletedEventArgs e);
    
    public delegate void MoveDirectoryInGuestCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    public delegate void MoveFileInGuestCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    public delegate void MoveHostInto_TaskCompletedEventHandler(object sender, MoveHostInto_TaskCompletedEventArgs e);
    
    public delegate void MoveIntoFolder_TaskCompletedEventHandler(object sender, MoveIntoFolder_TaskCompletedEventArgs e);
    
    public delegate void MoveIntoResourcePoolCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    public delegate void MoveInto_TaskCompletedEventHandler(object sender, MoveInto_TaskCompletedEventArgs e);
    
    public delegate void MoveVirtualDisk_TaskCompletedEventHandler(object sender, MoveVirtualDisk_TaskCompletedEventArgs e);
    
    /// <summary>
    /// modify is member 0, so default(ObjectUpdateKind) is modify; enter is 1 and leave is 2.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public enum ObjectUpdateKind {
        
        modify,
        
        enter,
        
        leave,
    }
    
    public delegate void OpenInventoryViewFolderCompletedEventHandler(object sender, OpenInventoryViewFolderCompletedEventArgs e);
    
    public delegate void OverwriteCustomizationSpecCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    public delegate void ParseDescriptorCompletedEventHandler(object sender, ParseDescriptorCompletedEventArgs e);
    
    /// <summary>
    /// absolute 0, delta 1, rate 2; the XML text is exactly these lowercase names.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public enum PerfStatsType {
        
        absolute,
        
        delta,
        
        rate,
    }
    
    /// <summary>
    /// none is the last member, value 5, not zero, so default(PerfSummaryType) is average; code
    /// that needs none must assign it explicitly.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public enum PerfSummaryType {
        
        average,
        
        maximum,
        
        minimum,
        
        latest,
        
        summation,
        
        none,
    }
    
    public delegate void PerformDvsProductSpecOperation_TaskCompletedEventHandler(object sender, PerformDvsProductSpecOperation_TaskCompletedEventArgs e);
    
    public delegate void PerformVsanUpgradePreflightCheckCompletedEventHandler(object sender, PerformVsanUpgradePreflightCheckCompletedEventArgs e);
    
    public delegate void PerformVsanUpgrade_TaskCompletedEventHandler(object sender, PerformVsanUpgrade_TaskCompletedEventArgs e);
    
    public delegate void PlaceVmCompletedEventHandler(object sender, PlaceVmCompletedEventArgs e);
    
    /// <summary>
    /// PostEvent and PostHealthUpdates both complete with the base arguments, so neither handler
    /// receives a result object.
    /// </summary>
    public delegate void PostEventCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    public delegate void PostHealthUpdatesCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    public delegate void PowerDownHostToStandBy_TaskCompletedEventHandler(object sender, PowerDownHostToStandBy_TaskCompletedEventArgs e);
    
    public delegate void PowerOffVApp_TaskCompletedEventHandler(object sender, PowerOffVApp_TaskCompletedEventArgs e);
    
    public delegate void PowerOffVM_TaskCompletedEventHandler(object sender, PowerOffVM_TaskCompletedEventArgs e);
    
    public delegate void PowerOnMultiVM_TaskCompletedEventHandler(object sender, PowerOnMultiVM_TaskCompletedEventArgs e);
    
    public delegate void PowerOnVApp_TaskCompletedEventHandler(object sender, PowerOnVApp_TaskCompletedEventArgs e);
    
    public delegate void PowerOnVM_TaskCompletedEventHandler(object sender, PowerOnVM_TaskCompletedEventArgs e);
    
    public delegate void PowerUpHostFromStandBy_TaskCompletedEventHandler(object sender, PowerUpHostFromStandBy_TaskCompletedEventArgs e);
    
    public delegate void PrepareCryptoCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    public delegate void PromoteDisks_TaskCompletedEventHandler(object sender, PromoteDisks_TaskCompletedEventArgs e);
    
    /// <summary>
    /// Values are add 0, remove 1, assign 2, indirectRemove 3; add is therefore the default of an
    /// unassigned PropertyChangeOp.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public enum PropertyChangeOp {
        
        add,
        
        remove,
        
        assign,
        
        /// <summary>
        /// XmlSerializer writes and expects the camel-case text indirectRemove exactly, so a
        /// differently cased value in a document fails to deserialize.
        /// </summary>
        indirectRemove,
    }
    
    public delegate void PutUsbScanCodesCompletedEventHandler(object sender, PutUsbScanCodesCompletedEventArgs e);
    
    public delegate void QueryAnswerFileStatusCompletedEventHandler(object sender, QueryAnswerFileStatusCompletedEventArgs e);
    
    public delegate void QueryAssignedLicensesCompletedEventHandler(object sender, QueryAssignedLicensesCompletedEventArgs e);
    
    public delegate void QueryAvailableDisksForVmfsCompletedEventHandler(object sender, QueryAvailableDisksForVmfsCompletedEventArgs e);
    
    public delegate void QueryAvailableDvsSpecCompletedEventHandler(object sender, QueryAvailableDvsSpecCompletedEventArgs e);
    
    public delegate void QueryAvailablePartitionCompletedEventHandler(object sender, QueryAvailablePartitionCompletedEventArgs e);
    
    public delegate void QueryAvailablePerfMetricCompletedEventHandler(object sender, QueryAvailablePerfMetricCompletedEventArgs e);
    
    public delegate void QueryAvailableSsdsCompletedEventHandler(object sender, QueryAvailableSsdsCompletedEventArgs e);
    
    public delegate void QueryAvailableTimeZonesCompletedEventHandler(object sender, QueryAvailableTimeZonesCompletedEventArgs e);
    
    public delegate void QueryBootDevicesCompletedEventHandler(object sender, QueryBootDevicesCompletedEventArgs e);
    
    public delegate void QueryBoundVnicsCompletedEventHandler(object sender, QueryBoundVnicsCompletedEventArgs e);
    
    public delegate void QueryCandidateNicsCompletedEventHandler(object sender, QueryCandidateNicsCompletedEventArgs e);
    
    public delegate void QueryChangedDiskAreasCompletedEventHandler(object sender, QueryChangedDiskAreasCompletedEventArgs e);
    
    public delegate void QueryCmmdsCompletedEventHandler(object sender, QueryCmmdsCompletedEventArgs e);
    
    public delegate void QueryCompatibleHostForExistingDvsCompletedEventHandler(object sender, QueryCompatibleHostForExistingDvsCompletedEventArgs e);
    
    public delegate void QueryCompatibleHostForNewDvsCompletedEventHandler(object sender, QueryCompatibleHostForNewDvsCompletedEventArgs e);
    
    public delegate void QueryComplianceStatusCompletedEventHandler(object sender, QueryComplianceStatusCompletedEventArgs e);
    
    /// <summary>
    /// QueryConfigOption, QueryConfigOptionDescriptor and QueryConfigOptionEx are three separate
    /// delegate types with three separate argument types, so each needs a handler of its own
    /// signature.
    /// </summary>
    public delegate void QueryConfigOptionCompletedEventHandler(object sender, QueryConfigOptionCompletedEventArgs e);
    
    public delegate void QueryConfigOptionDescriptorCompletedEventHandler(object sender, QueryConfigOptionDescriptorCompletedEventArgs e);
    
    public delegate void QueryConfigOptionExCompletedEventHandler(object sender, QueryConfigOptionExCompletedEventArgs e);
    
    public delegate void QueryConfigTargetCompletedEventHandler(object sender, QueryConfigTargetCompletedEventArgs e);
    
    public delegate void QueryConfiguredModuleOptionStringCompletedEventHandler(object sender, QueryConfiguredModuleOptionStringCompletedEventArgs e);
    
    public delegate void QueryConnectionInfoCompletedEventHandler(object sender, QueryConnectionInfoCompletedEventArgs e);
    
    public delegate void QueryConnectionInfoViaSpecCompletedEventHandler(object sender, QueryConnectionInfoViaSpecCompletedEventArgs e);
    
    public delegate void QueryDatastorePerformanceSummaryCompletedEventHandler(object sender, QueryDatastorePerformanceSummaryCompletedEventArgs e);
    
    public delegate void QueryDateTimeCompletedEventHandler(object sender, QueryDateTimeCompletedEventArgs e);
    
    /// <summary>
    /// Like every delegate here, this returns void, so a handler cannot pass a value back to the
    /// code raising the completion; any response has to go through other means.
    /// </summary>
    public delegate void QueryDescriptionsCompletedEventHandler(object sender, QueryDescriptionsCompletedEventArgs e);
}
