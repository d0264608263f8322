// Stand-in for the EWS managed API's property sets and schemas. The local store always returns every
// property of an item, so a property set only names what the caller asks for.
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Data
{
    public class PropertyDefinitionBase
    {
        internal PropertyDefinitionBase(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class PropertySet
    {
        public PropertySet(BasePropertySet basePropertySet)
        {
            BasePropertySet = basePropertySet;
        }

        public PropertySet(params PropertyDefinitionBase[] additionalProperties)
        {
            BasePropertySet = BasePropertySet.IdOnly;
            AdditionalProperties.AddRange(additionalProperties);
        }

        /// <summary>
        /// Unlike the EWS managed API, where the base set and additional properties decide which
        /// properties come back from the server, MailStore.LoadItem takes no property set. These
        /// values therefore change nothing about what is loaded.
        /// </summary>
        public BasePropertySet BasePropertySet { get; }
        public List<PropertyDefinitionBase> AdditionalProperties { get; } = new List<PropertyDefinitionBase>();
    }

    public static class ItemSchema
    {
        public static readonly PropertyDefinitionBase Id = new PropertyDefinitionBase("Id");
        public static readonly PropertyDefinitionBase MimeContent = new PropertyDefinitionBase("MimeContent");
        public static readonly PropertyDefinitionBase Subject = new PropertyDefinitionBase("Subject");
        public static readonly PropertyDefinitionBase ItemClass = new PropertyDefinitionBase("ItemClass");
        public static readonly PropertyDefinitionBase LastModifiedName = new PropertyDefinitionBase("LastModifiedName");
        public static readonly PropertyDefinitionBase ReminderDueBy = new PropertyDefinitionBase("ReminderDueBy");
        public static readonly PropertyDefinitionBase IsReminderSet = new PropertyDefinitionBase("IsReminderSet");
        public static readonly PropertyDefinitionBase Importance = new PropertyDefinitionBase("Importance");
    }

    public static class TaskSchema
    {
        public static readonly PropertyDefinitionBase StartDate = new PropertyDefinitionBase("StartDate");
        public static readonly PropertyDefinitionBase DueDate = new PropertyDefinitionBase("DueDate");
        public static readonly PropertyDefinitionBase Owner = new PropertyDefinitionBase("Owner");
        public static readonly PropertyDefinitionBase Mileage = new PropertyDefinitionBase("Mileage");
        public static readonly PropertyDefinitionBase TotalWork = new PropertyDefinitionBase("TotalWork");
        public static readonly PropertyDefinitionBase PercentComplete = new PropertyDefinitionBase("PercentComplete");
    }

    public static class AppointmentSchema
    {
        public static readonly PropertyDefinitionBase RequiredAttendees = new PropertyDefinitionBase("RequiredAttendees");
        public static readonly PropertyDefinitionBase OptionalAttendees = new PropertyDefinitionBase("OptionalAttendees");
    }
}
