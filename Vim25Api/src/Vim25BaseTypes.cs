// Base data types of the vim25 proxy that the event classes in Vimservice.cs derive from or hold.
namespace Vim25Api {
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// The root of most types below. dynamicType is a plain string property, so XmlSerializer
    /// writes it as a child element like any other member.
    /// </summary>
    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class DynamicData {
        public string dynamicType { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class MethodFault {
        /// <summary>
        /// MethodFault and LocalizedMethodFault refer to each other, so a chain of causes can nest
        /// to any depth. A null reference at any level is left out of the XML.
        /// </summary>
        public LocalizedMethodFault faultCause { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class LocalizedMethodFault : DynamicData {
        public MethodFault fault { get; set; }
        public string localizedMessage { get; set; }
    }

    /// <summary>
    /// Each subclass below adds one moref beside this shared display name.
    /// </summary>
    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class EntityEventArgument : DynamicData {
        public string name { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class HostEventArgument : EntityEventArgument {
        public ManagedObjectReference host { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class VmEventArgument : EntityEventArgument {
        public ManagedObjectReference vm { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class ResourcePoolEventArgument : EntityEventArgument {
        public ManagedObjectReference resourcePool { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class ScheduledTaskEventArgument : EntityEventArgument {
        public ManagedObjectReference scheduledTask { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class ChangesInfoEventArgument : DynamicData {
        public string modified { get; set; }
        public string added { get; set; }
        public string deleted { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class DistributedVirtualSwitchPortConnection : DynamicData {
        public string switchUuid { get; set; }
        public string portKey { get; set; }
    }

    /// <summary>
    /// The members have no XmlEnum attribute, so each one is read and written by its exact member
    /// name.
    /// </summary>
    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public enum VirtualMachineFaultToleranceState {
        notConfigured,
        disabled,
        enabled,
        needSecondary,
        starting,
        running,
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class Event : DynamicData {
        public int key { get; set; }
        /// <summary>
        /// Value-typed members such as key and createdTime have no ...Specified companion, so they
        /// are always written. When unset they go out as 0 or DateTime.MinValue.
        /// </summary>
        public DateTime createdTime { get; set; }
        public string userName { get; set; }
        public HostEventArgument host { get; set; }
        public VmEventArgument vm { get; set; }
        public string fullFormattedMessage { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class ScheduledTaskEvent : Event {
        public ScheduledTaskEventArgument scheduledTask { get; set; }
        public ManagedObjectReference entity { get; set; }
    }

    /// <summary>
    /// type becomes an XML attribute and Value becomes the element text. A reference to a VM
    /// therefore serializes as one element carrying type="VirtualMachine" with the id as its
    /// content. Vmware.cs builds such references from a stored Value string alone.
    /// </summary>
    [Serializable]
    [XmlType(Namespace="urn:vim25")]
    public class ManagedObjectReference {
        [XmlAttribute]
        public string type { get; set; }
        [XmlText]
        public string Value { get; set; }
    }
}
