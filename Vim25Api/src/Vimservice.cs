namespace Vim25Api {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System.CodeDom.Compiler;

    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class ScheduledTaskFailedEvent : ScheduledTaskEvent {
        
        private LocalizedMethodFault reasonField;
        
        /// <remarks/>
        public LocalizedMethodFault reason {
            get {
                return this.reasonField;
            }
            set {
                this.reasonField = value;
            }
        }
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class ScheduledTaskCompletedEvent : ScheduledTaskEvent {
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class ScheduledTaskReconfiguredEvent : ScheduledTaskEvent {
        
        private ChangesInfoEventArgument configChangesField;
        
        /// <remarks/>
        public ChangesInfoEventArgument configChanges {
            get {
                return this.configChangesField;
            }
            set {
                this.configChangesField = value;
            }
        }
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class ScheduledTaskRemovedEvent : ScheduledTaskEvent {
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class ScheduledTaskStartedEvent : ScheduledTaskEvent {
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class ScheduledTaskCreatedEvent : ScheduledTaskEvent {
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmEvent : Event {
        
        private bool templateField;
        
        /// <remarks/>
        public bool template {
            get {
                return this.templateField;
            }
            set {
                this.templateField = value;
            }
        }
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmRequirementsExceedCurrentEVCModeEvent : VmEvent {
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmReloadFromPathFailedEvent : VmEvent {
        
        private string configPathField;
        
        /// <remarks/>
        public string configPath {
            get {
                return this.configPathField;
            }
            set {
                this.configPathField = value;
            }
        }
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmReloadFromPathEvent : VmEvent {
        
        private string configPathField;
        
        /// <remarks/>
        public string configPath {
            get {
                return this.configPathField;
            }
            set {
                this.configPathField = value;
            }
        }
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class CustomizationEvent : VmEvent {
        
        private string logLocationField;
        
        /// <remarks/>
        public string logLocation {
            get {
                return this.logLocationField;
            }
            set {
                this.logLocationField = value;
            }
        }
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class CustomizationFailed : CustomizationEvent {
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class CustomizationNetworkSetupFailed : CustomizationFailed {
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class CustomizationLinuxIdentityFailed : CustomizationFailed {
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class CustomizationSysprepFailed : CustomizationFailed {
        
        private string sysprepVersionField;
        
        private string systemVersionField;
        
        /// <remarks/>
        public string sysprepVersion {
            get {
                return this.sysprepVersionField;
            }
            set {
                this.sysprepVersionField = value;
            }
        }
        
        /// <remarks/>
        public string systemVersion {
            get {
                return this.systemVersionField;
            }
            set {
                this.systemVersionField = value;
            }
        }
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class CustomizationUnknownFailure : CustomizationFailed {
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class CustomizationSucceeded : CustomizationEvent {
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class CustomizationStartedEvent : CustomizationEvent {
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmResourcePoolMovedEvent : VmEvent {
        
        private ResourcePoolEventArgument oldParentField;
        
        private ResourcePoolEventArgument newParentField;
        
        /// <remarks/>
        public ResourcePoolEventArgument oldParent {
            get {
                return this.oldParentField;
            }
            set {
                this.oldParentField = value;
            }
        }
        
        /// <remarks/>
        public ResourcePoolEventArgument newParent {
            get {
                return this.newParentField;
            }
            set {
                this.newParentField = value;
            }
        }
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class MigrationEvent : VmEvent {
        
        private LocalizedMethodFault faultField;
        
        /// <remarks/>
        public LocalizedMethodFault fault {
            get {
                return this.faultField;
            }
            set {
                this.faultField = value;
            }
        }
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class MigrationResourceErrorEvent : MigrationEvent {
        
        private ResourcePoolEventArgument dstPoolField;
        
        private HostEventArgument dstHostField;
        
        /// <remarks/>
        public ResourcePoolEventArgument dstPool {
            get {
                return this.dstPoolField;
            }
            set {
                this.dstPoolField = value;
            }
        }
        
        /// <remarks/>
        public HostEventArgument dstHost {
            get {
                return this.dstHostField;
            }
            set {
                this.dstHostField = value;
            }
        }
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class MigrationResourceWarningEvent : MigrationEvent {
        
        private ResourcePoolEventArgument dstPoolField;
        
        private HostEventArgument dstHostField;
        
        /// <remarks/>
        public ResourcePoolEventArgument dstPool {
            get {
                return this.dstPoolField;
            }
            set {
                this.dstPoolField = value;
            }
        }
        
        /// <remarks/>
        public HostEventArgument dstHost {
            get {
                return this.dstHostField;
            }
            set {
                this.dstHostField = value;
            }
        }
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class MigrationHostErrorEvent : MigrationEvent {
        
        private HostEventArgument dstHostField;
        
        /// <remarks/>
        public HostEventArgument dstHost {
            get {
                return this.dstHostField;
            }
            set {
                this.dstHostField = value;
            }
        }
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class MigrationHostWarningEvent : MigrationEvent {
        
        private HostEventArgument dstHostField;
        
        /// <remarks/>
        public HostEventArgument dstHost {
            get {
                return this.dstHostField;
            }
            set {
                this.dstHostField = value;
            }
        }
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class MigrationErrorEvent : MigrationEvent {
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class MigrationWarningEvent : MigrationEvent {
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmDasUpdateOkEvent : VmEvent {
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class NoMaintenanceModeDrsRecommendationForVM : VmEvent {
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmDasUpdateErrorEvent : VmEvent {
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmPoweringOnWithCustomizedDVPortEvent : VmEvent {
        
        private VnicPortArgument[] vnicField;
        
        /// <remarks/>
        [XmlElementAttribute("vnic")]
        public VnicPortArgument[] vnic {
            get {
                return this.vnicField;
            }
            set {
                this.vnicField = value;
            }
        }
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VnicPortArgument : DynamicData {
        
        private string vnicField;
        
        private DistributedVirtualSwitchPortConnection portField;
        
        /// <remarks/>
        public string vnic {
            get {
                return this.vnicField;
            }
            set {
                this.vnicField = value;
            }
        }
        
        /// <remarks/>
        public DistributedVirtualSwitchPortConnection port {
            get {
                return this.portField;
            }
            set {
                this.portField = value;
            }
        }
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmConnectedEvent : VmEvent {
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmRelayoutUpToDateEvent : VmEvent {
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmRelayoutSuccessfulEvent : VmEvent {
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmFailedRelayoutEvent : VmEvent {
        
        private LocalizedMethodFault reasonField;
        
        /// <remarks/>
        public LocalizedMethodFault reason {
            get {
                return this.reasonField;
            }
            set {
                this.reasonField = value;
            }
        }
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmFailedRelayoutOnVmfs2DatastoreEvent : VmEvent {
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmFaultToleranceVmTerminatedEvent : VmEvent {
        
        private string reasonField;
        
        /// <remarks/>
        public string reason {
            get {
                return this.reasonField;
            }
            set {
                this.reasonField = value;
            }
        }
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmPrimaryFailoverEvent : VmEvent {
        
        private string reasonField;
        
        /// <remarks/>
        public string reason {
            get {
                return this.reasonField;
            }
            set {
                this.reasonField = value;
            }
        }
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmNoCompatibleHostForSecondaryEvent : VmEvent {
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmTimedoutStartingSecondaryEvent : VmEvent {
        
        private long timeoutField;
        
        private bool timeoutFieldSpecified;
        
        /// <remarks/>
        public long timeout {
            get {
                return this.timeoutField;
            }
            set {
                this.timeoutField = value;
            }
        }
        
        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool timeoutSpecified {
            get {
                return this.timeoutFieldSpecified;
            }
            set {
                this.timeoutFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmFailedStartingSecondaryEvent : VmEvent {
        
        private string reasonField;
        
        /// <remarks/>
        public string reason {
            get {
                return this.reasonField;
            }
            set {
                this.reasonField = value;
            }
        }
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmFailedUpdatingSecondaryConfig : VmEvent {
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmSecondaryStartedEvent : VmEvent {
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmStartingSecondaryEvent : VmEvent {
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmSecondaryEnabledEvent : VmEvent {
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmSecondaryDisabledBySystemEvent : VmEvent {
        
        private LocalizedMethodFault reasonField;
        
        /// <remarks/>
        public LocalizedMethodFault reason {
            get {
                return this.reasonField;
            }
            set {
                this.reasonField = value;
            }
        }
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmSecondaryDisabledEvent : VmEvent {
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmFaultToleranceStateChangedEvent : VmEvent {
        
        private VirtualMachineFaultToleranceState oldStateField;
        
        private VirtualMachineFaultToleranceState newStateField;
        
        /// <remarks/>
        public VirtualMachineFaultToleranceState oldState {
            get {
                return this.oldStateField;
            }
            set {
                this.oldStateField = value;
            }
        }
        
        /// <remarks/>
        public VirtualMachineFaultToleranceState newState {
            get {
                return this.newStateField;
            }
            set {
                this.newStateField = value;
            }
        }
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmFaultToleranceTurnedOffEvent : VmEvent {
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmSecondaryAddedEvent : VmEvent {
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmWwnChangedEvent : VmEvent {
        
        private long[] oldNodeWwnsField;
        
        private long[] oldPortWwnsField;
        
        private long[] newNodeWwnsField;
        
        private long[] newPortWwnsField;
        
        /// <remarks/>
        [XmlElementAttribute("oldNodeWwns")]
        public long[] oldNodeWwns {
            get {
                return this.oldNodeWwnsField;
            }
            set {
                this.oldNodeWwnsField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("oldPortWwns")]
        public long[] oldPortWwns {
            get {
                return this.oldPortWwnsField;
            }
            set {
                this.oldPortWwnsField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("newNodeWwns")]
        public long[] newNodeWwns {
            get {
                return this.newNodeWwnsField;
            }
            set {
                this.newNodeWwnsField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("newPortWwns")]
        public long[] newPortWwns {
            get {
                return this.newPortWwnsField;
            }
            set {
                this.newPortWwnsField = value;
            }
        }
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmWwnAssignedEvent : VmEvent {
        
        private long[] nodeWwnsField;
        
        private long[] portWwnsField;
        
        /// <remarks/>
        [XmlElementAttribute("nodeWwns")]
        public long[] nodeWwns {
            get {
                return this.nodeWwnsField;
            }
            set {
                this.nodeWwnsField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("portWwns")]
        public long[] portWwns {
            get {
                return this.portWwnsField;
            }
            set {
                this.portWwnsField = value;
            }
        }
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmGuestOSCrashedEvent : VmEvent {
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmAcquiredTicketEvent : VmEvent {
        
        private string ticketTypeField;
        
        /// <remarks/>
        public string ticketType {
            get {
                return this.ticketTypeField;
            }
            set {
                this.ticketTypeField = value;
            }
        }
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmAcquiredMksTicketEvent : VmEvent {
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:vim25")]
    public class VmWwnConflictEvent : VmEvent {
        
        private VmEventArgument[] conflictedVmsField;
        
        private HostEventArgument[] conflictedHostsField;
        
        private long wwnField;
        
        /// <remarks/>
        [XmlElementAttribute("conflictedVms")]
        public VmEventArgument[] conflictedVms {
            get {
                return this.conflictedVmsField;
            }
            set {
                this.conflictedVmsField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("conflictedHosts")]
        public HostEventArgument[] conflictedHosts {
            get {
                return this.conflictedHostsField;
            }
            set {
                this.conflictedHostsField = value;
            }
        }
        
        /// <remarks/>
        public long wwn {
            get {
                return this.wwnField;
            }
            set {
                this.wwnField = value;
            }
        }
    }
}
