// Stand-in for the EWS managed API's items (EmailMessage, Contact, Appointment, Task) and their parts.
// An item keeps its properties as strings and is saved to / bound from the local mailbox store.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.Exchange.WebServices.Data
{
    public class MimeContent
    {
        public MimeContent(string characterSet, byte[] content)
        {
            CharacterSet = characterSet;
            Content = content;
        }

        public string CharacterSet { get; set; }
        public byte[] Content { get; set; }
    }

    public class MessageBody
    {
        public MessageBody(string text)
        {
            Text = text;
        }

        public string Text { get; set; }

        public static implicit operator MessageBody(string text) => new MessageBody(text);

        public override string ToString() => Text ?? string.Empty;
    }

    public class ExtendedPropertyDefinition
    {
        public ExtendedPropertyDefinition(int tag, MapiPropertyType mapiType)
        {
            Tag = tag;
            MapiType = mapiType;
        }

        public int Tag { get; }
        public MapiPropertyType MapiType { get; }
    }

    public class Item
    {
        internal readonly Dictionary<string, string> Properties = new Dictionary<string, string>();
        protected readonly ExchangeService Service;

        public Item(ExchangeService service, string itemClass)
        {
            Service = service;
            ItemClass = itemClass;
            Attachments = new AttachmentCollection(this);
        }

        public ItemId Id { get; internal set; }
        public MimeContent MimeContent { get; set; }
        public AttachmentCollection Attachments { get; }

        public string ItemClass { get => Get("ItemClass"); set => Set("ItemClass", value); }
        public string Subject { get => Get("Subject"); set => Set("Subject", value); }
        /// <summary>
        /// Each read builds a new MessageBody, so changing Text on it leaves the item unchanged;
        /// the library's item keeps one MessageBody whose edits are saved.
        /// </summary>
        public MessageBody Body { get => Get("Body") == null ? null : new MessageBody(Get("Body")); set => Set("Body", value?.Text); }
        public Importance Importance { get => GetEnum("Importance", Importance.Normal); set => Set("Importance", value); }
        public Sensitivity Sensitivity { get => GetEnum("Sensitivity", Sensitivity.Normal); set => Set("Sensitivity", value); }
        public bool IsReminderSet { get => Get("IsReminderSet") == "True"; set => Set("IsReminderSet", value); }
        public DateTime ReminderDueBy { get => GetDate("ReminderDueBy") ?? DateTime.MinValue; set => Set("ReminderDueBy", value); }
        public int ReminderMinutesBeforeStart { get => GetInt("ReminderMinutesBeforeStart") ?? 15; set => Set("ReminderMinutesBeforeStart", value); }
        public string LastModifiedName { get => Get("LastModifiedName"); set => Set("LastModifiedName", value); }
        public string DisplayCc { get => Get("DisplayCc"); set => Set("DisplayCc", value); }
        public string DisplayTo { get => Get("DisplayTo"); set => Set("DisplayTo", value); }

        public void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value)
        {
            Set("Extended:" + extendedPropertyDefinition.Tag.ToString("X4"), value);
        }

        public void Save(FolderId parentFolderId)
        {
            if (Id != null)
            {
                throw new InvalidOperationException("This operation can't be performed because this service object already has an ID. To update this service object, use the Update() method instead.");
            }

            var folder = Folder.Bind(Service, parentFolderId);
            // Complete writes the derived Subject and MimeContent into this object before it is
            // stored; the library's Save fills in the Id but does not load such server-computed
            // values into the local item.
            Complete();
            Id = new ItemId(folder.Id.UniqueId + "|" + Guid.NewGuid().ToString("N"));
            MailStore.SaveItem(this);
        }

        public void Update(ConflictResolutionMode conflictResolutionMode)
        {
            if (Id == null)
            {
                throw new InvalidOperationException("This operation can't be performed because this service object doesn't have an Id.");
            }

            // conflictResolutionMode is not read and no change key is kept, so the library's
            // conflict checks have no counterpart here.
            MailStore.Authorize(Service, new Mailbox(MailStore.MailboxOfId(Id.UniqueId)));
            if (!File.Exists(MailStore.ItemFile(Id.UniqueId)))
            {
                throw new ServiceResponseException("The specified object was not found in the store.");
            }

            Complete();
            MailStore.SaveItem(this);
        }

        // What the server fills in on save: the subject from the MIME content, or MIME content from the properties.
        protected virtual void Complete()
        {
            if (Subject == null && MimeContent?.Content != null)
            {
                // The bytes are decoded as UTF-8 whatever CharacterSet says, and the first
                // matching line anywhere is taken as is, with no header unfolding or decoding of
                // encoded words as Exchange does when it parses the MIME.
                var text = Encoding.UTF8.GetString(MimeContent.Content);
                var line = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None)
                    .FirstOrDefault(l => l.StartsWith("Subject:", StringComparison.OrdinalIgnoreCase) || l.StartsWith("SUMMARY:", StringComparison.OrdinalIgnoreCase));
                Subject = line?.Substring(line.IndexOf(':') + 1).Trim();
            }
        }

        protected static T BindAs<T>(ExchangeService service, ItemId id) where T : Item
        {
            MailStore.Authorize(service, new Mailbox(MailStore.MailboxOfId(id.UniqueId)));
            var item = MailStore.LoadItem(service, id) as T;
            if (item == null)
            {
                throw new ServiceLocalException("The item type returned by the service isn't compatible with the requested item type.");
            }

            return item;
        }

        internal string Get(string name)
        {
            string value;
            return Properties.TryGetValue(name, out value) ? value : null;
        }

        internal void Set(string name, object value)
        {
            if (value == null)
            {
                Properties.Remove(name);
            }
            else
            {
                Properties[name] = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        internal DateTime? GetDate(string name) => Get(name) == null ? (DateTime?)null : DateTime.Parse(Get(name), CultureInfo.InvariantCulture);

        internal int? GetInt(string name) => Get(name) == null ? (int?)null : int.Parse(Get(name), CultureInfo.InvariantCulture);

        internal T GetEnum<T>(string name, T fallback) where T : struct => Get(name) == null ? fallback : (T)Enum.Parse(typeof(T), Get(name));

        internal StringList GetList(string name) => new StringList(this, name);
    }

    public class ServiceLocalException : Exception
    {
        public ServiceLocalException(string message) : base(message)
        {
        }
    }

    public class EmailMessage : Item
    {
        public EmailMessage(ExchangeService service) : base(service, "IPM.Note")
        {
        }

        public static EmailMessage Bind(ExchangeService service, ItemId id) => BindAs<EmailMessage>(service, id);

        /// <summary>
        /// The property set is ignored, so every stored property comes back; the library loads only
        /// those the set names. The same holds for the other typed Bind overloads.
        /// </summary>
        public static EmailMessage Bind(ExchangeService service, ItemId id, PropertySet propertySet) => BindAs<EmailMessage>(service, id);
    }

    public class Contact : Item
    {
        public Contact(ExchangeService service) : base(service, "IPM.Contact")
        {
            EmailAddresses = new KeyedStrings<EmailAddressKey>(this, "EmailAddress");
            PhoneNumbers = new KeyedStrings<PhoneNumberKey>(this, "Phone");
            ImAddresses = new KeyedStrings<ImAddressKey>(this, "ImAddress");
            PhysicalAddresses = new PhysicalAddressDictionary(this);
        }

        public static Contact Bind(ExchangeService service, ItemId id) => BindAs<Contact>(service, id);

        public static Contact Bind(ExchangeService service, ItemId id, PropertySet propertySet) => BindAs<Contact>(service, id);

        public string Alias { get => Get("Alias"); set => Set("Alias", value); }
        public string DisplayName { get => Get("DisplayName"); set => Set("DisplayName", value); }
        public string GivenName { get => Get("GivenName"); set => Set("GivenName", value); }
        public string MiddleName { get => Get("MiddleName"); set => Set("MiddleName", value); }
        public string Surname { get => Get("Surname"); set => Set("Surname", value); }
        public string NickName { get => Get("NickName"); set => Set("NickName", value); }
        public string Generation { get => Get("Generation"); set => Set("Generation", value); }
        public string JobTitle { get => Get("JobTitle"); set => Set("JobTitle", value); }
        public string CompanyName { get => Get("CompanyName"); set => Set("CompanyName", value); }
        public string Department { get => Get("Department"); set => Set("Department", value); }
        public string Manager { get => Get("Manager"); set => Set("Manager", value); }
        public string AssistantName { get => Get("AssistantName"); set => Set("AssistantName", value); }
        public string SpouseName { get => Get("SpouseName"); set => Set("SpouseName", value); }
        public DateTime? Birthday { get => GetDate("Birthday"); set => Set("Birthday", value?.ToString("o")); }
        public DateTime? WeddingAnniversary { get => GetDate("WeddingAnniversary"); set => Set("WeddingAnniversary", value?.ToString("o")); }
        public FileAsMapping FileAsMapping { get => GetEnum("FileAsMapping", FileAsMapping.None); set => Set("FileAsMapping", value); }
        public StringList Companies { get => GetList("Companies"); set => Set("Companies", value?.Joined); }
        /// <summary>
        /// These indexers give null for a key with no value, where the library's contact
        /// dictionaries throw KeyNotFoundException; email addresses here are plain strings, not
        /// EmailAddress objects.
        /// </summary>
        public KeyedStrings<EmailAddressKey> EmailAddresses { get; }
        public KeyedStrings<PhoneNumberKey> PhoneNumbers { get; }
        public KeyedStrings<ImAddressKey> ImAddresses { get; }
        public PhysicalAddressDictionary PhysicalAddresses { get; }

        public void SetContactPicture(byte[] content)
        {
            Set("ContactPicture", Convert.ToBase64String(content));
        }

        // A contact saved from its properties gets its vCard as MIME content.
        protected override void Complete()
        {
            if (Subject == null)
            {
                Subject = DisplayName;
            }

            if (MimeContent == null)
            {
                // The card carries only N, FN, ORG, TITLE, EMAIL and TEL lines with unescaped
                // values; other contact fields are left out.
                var card = new StringBuilder("BEGIN:VCARD\r\nVERSION:3.0\r\n");
                card.Append("N:" + Surname + ";" + GivenName + "\r\n");
                card.Append("FN:" + DisplayName + "\r\n");
                if (CompanyName != null)
                {
                    card.Append("ORG:" + CompanyName + ";" + Department + "\r\n");
                }

                if (JobTitle != null)
                {
                    card.Append("TITLE:" + JobTitle + "\r\n");
                }

                foreach (EmailAddressKey key in Enum.GetValues(typeof(EmailAddressKey)))
                {
                    if (EmailAddresses[key] != null)
                    {
                        card.Append("EMAIL;TYPE=INTERNET:" + EmailAddresses[key] + "\r\n");
                    }
                }

                foreach (PhoneNumberKey key in Enum.GetValues(typeof(PhoneNumberKey)))
                {
                    if (PhoneNumbers[key] != null)
                    {
                        card.Append("TEL;TYPE=" + key + ":" + PhoneNumbers[key] + "\r\n");
                    }
                }

                card.Append("END:VCARD\r\n");
                MimeContent = new MimeContent("UTF-8", Encoding.UTF8.GetBytes(card.ToString()));
            }
        }
    }

    public class Appointment : Item
    {
        public Appointment(ExchangeService service) : base(service, "IPM.Appointment")
        {
            RequiredAttendees = new AttendeeCollection(this, "RequiredAttendees");
            OptionalAttendees = new AttendeeCollection(this, "OptionalAttendees");
        }

        public static Appointment Bind(ExchangeService service, ItemId id) => BindAs<Appointment>(service, id);

        public static Appointment Bind(ExchangeService service, ItemId id, PropertySet propertySet) => BindAs<Appointment>(service, id);

        public AttendeeCollection RequiredAttendees { get; }
        public AttendeeCollection OptionalAttendees { get; }

        protected override void Complete()
        {
            base.Complete();
            if (MimeContent == null)
            {
                MimeContent = new MimeContent("UTF-8", Encoding.UTF8.GetBytes(
                    "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nBEGIN:VEVENT\r\nSUMMARY:" + Subject + "\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n"));
            }
        }
    }

    public class Task : Item
    {
        public Task(ExchangeService service) : base(service, "IPM.Task")
        {
        }

        public static Task Bind(ExchangeService service, ItemId id) => BindAs<Task>(service, id);

        public static Task Bind(ExchangeService service, ItemId id, PropertySet propertySet) => BindAs<Task>(service, id);

        public DateTime? StartDate { get => GetDate("StartDate"); set => Set("StartDate", value?.ToString("o")); }
        public DateTime? DueDate { get => GetDate("DueDate"); set => Set("DueDate", value?.ToString("o")); }
        public DateTime? CompleteDate { get => GetDate("CompleteDate"); set => Set("CompleteDate", value?.ToString("o")); }
        public int? TotalWork { get => GetInt("TotalWork"); set => Set("TotalWork", value); }
        public int? ActualWork { get => GetInt("ActualWork"); set => Set("ActualWork", value); }
        public double PercentComplete { get => Get("PercentComplete") == null ? 0 : double.Parse(Get("PercentComplete"), CultureInfo.InvariantCulture); set => Set("PercentComplete", value); }
        public string Owner { get => Get("Owner"); set => Set("Owner", value); }
        public bool IsTeamTask { get => Get("IsTeamTask") == "True"; set => Set("IsTeamTask", value); }
        public string BillingInformation { get => Get("BillingInformation"); set => Set("BillingInformation", value); }
        public TaskStatus Status { get => GetEnum("Status", TaskStatus.NotStarted); set => Set("Status", value); }
        public string Mileage { get => Get("Mileage"); set => Set("Mileage", value); }
        public StringList Companies { get => GetList("Companies"); set => Set("Companies", value?.Joined); }
        public Recurrence Recurrence { get; set; }

        protected override void Complete()
        {
            base.Complete();
            if (MimeContent == null)
            {
                MimeContent = new MimeContent("UTF-8", Encoding.UTF8.GetBytes(
                    "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nBEGIN:VTODO\r\nSUMMARY:" + Subject + "\r\nSTATUS:" + Status + "\r\nEND:VTODO\r\nEND:VCALENDAR\r\n"));
            }
        }
    }

    /// <summary>
    /// Concrete with three plain properties here, while the library's Recurrence is abstract and
    /// set through pattern subclasses such as DailyPattern.
    /// </summary>
    public class Recurrence
    {
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public int? NumberOfOccurrences { get; set; }
    }

    // A list of strings kept in one item property (one value a line).
    public class StringList
    {
        private readonly List<string> values;
        private readonly Item owner;
        private readonly string name;

        public StringList()
        {
            values = new List<string>();
        }

        internal StringList(Item owner, string name)
        {
            this.owner = owner;
            this.name = name;
            var stored = owner.Get(name);
            // A value holding a newline reads back as several entries, since the stored form
            // splits on '\n'; the library's StringList keeps each string whole.
            values = string.IsNullOrEmpty(stored) ? new List<string>() : stored.Split('\n').ToList();
        }

        public int Count => values.Count;

        public string this[int index] => values[index];

        internal string Joined => string.Join("\n", values);

        public void Add(string value)
        {
            values.Add(value);
            owner?.Set(name, Joined);
        }
    }

    public class KeyedStrings<TKey>
    {
        private readonly Item owner;
        private readonly string prefix;

        internal KeyedStrings(Item owner, string prefix)
        {
            this.owner = owner;
            this.prefix = prefix;
        }

        public string this[TKey key]
        {
            get => owner.Get(prefix + ":" + key);
            set => owner.Set(prefix + ":" + key, value);
        }
    }

    public class PhysicalAddressEntry
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string CountryOrRegion { get; set; }
    }

    public class PhysicalAddressDictionary
    {
        private readonly Item owner;

        internal PhysicalAddressDictionary(Item owner)
        {
            this.owner = owner;
        }

        public PhysicalAddressEntry this[PhysicalAddressKey key]
        {
            get
            {
                var prefix = "Address:" + key + ":";
                // An address with neither Street nor City reads back as null even when State or
                // PostalCode are set; the library throws KeyNotFoundException for a key with no
                // entry.
                if (owner.Get(prefix + "Street") == null && owner.Get(prefix + "City") == null)
                {
                    return null;
                }

                return new PhysicalAddressEntry
                {
                    Street = owner.Get(prefix + "Street"),
                    City = owner.Get(prefix + "City"),
                    State = owner.Get(prefix + "State"),
                    PostalCode = owner.Get(prefix + "PostalCode"),
                    CountryOrRegion = owner.Get(prefix + "CountryOrRegion")
                };
            }
            set
            {
                var prefix = "Address:" + key + ":";
                owner.Set(prefix + "Street", value?.Street);
                owner.Set(prefix + "City", value?.City);
                owner.Set(prefix + "State", value?.State);
                owner.Set(prefix + "PostalCode", value?.PostalCode);
                owner.Set(prefix + "CountryOrRegion", value?.CountryOrRegion);
            }
        }
    }

    public class Attendee
    {
        public Attendee(string smtpAddress)
        {
            Address = smtpAddress;
        }

        public string Address { get; set; }
    }

    public class AttendeeCollection
    {
        private readonly StringList addresses;

        internal AttendeeCollection(Item owner, string name)
        {
            addresses = new StringList(owner, name);
        }

        public int Count => addresses.Count;

        public Attendee this[int index] => new Attendee(addresses[index]);

        public Attendee Add(string smtpAddress)
        {
            addresses.Add(smtpAddress);
            return new Attendee(smtpAddress);
        }
    }

    public class AttachmentCollection
    {
        private readonly Item owner;

        internal AttachmentCollection(Item owner)
        {
            this.owner = owner;
        }

        public void AddFileAttachment(string fileName)
        {
            // The file is read at once and stored under its file name, so two files with one name
            // keep only the second; the library's AddFileAttachment returns a FileAttachment and
            // adds one each time.
            owner.Set("Attachment:" + Path.GetFileName(fileName), Convert.ToBase64String(File.ReadAllBytes(fileName)));
        }
    }
}
