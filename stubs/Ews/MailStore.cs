// Stand-in for the Exchange Online / Exchange Web Services server behind the EWS managed API.
// Mailboxes live in a local folder: the folder named by the environment variable EWS_STANDIN_STORE,
// else <CommonApplicationData>/EwsStandIn. Layout:
//   accounts.txt                      user=password lines (who may sign in)
//   mailboxes/<smtp address>/         the mailbox's root folder (MsgFolderRoot)
//   .../<folder id>/folder.xml        a folder: DisplayName and FolderClass
//   .../<item id>.xml                 an item: class, subject, MIME content and properties
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    internal static class MailStore
    {
        public static string Root
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("EWS_STANDIN_STORE");
                return string.IsNullOrEmpty(root)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "EwsStandIn")
                    : root;
            }
        }

        public static string MailboxesRoot => Path.Combine(Root, "mailboxes");

        // Checks the service's sign-in and returns the mailbox it works on.
        public static string Authorize(ExchangeService service, Mailbox mailbox)
        {
            var credentials = service.Credentials as WebCredentials;
            var accounts = Path.Combine(Root, "accounts.txt");
            // Only WebCredentials can sign in here. They are checked against accounts.txt, with
            // the user name compared case-insensitively and the password compared exactly.
            // Exchange also accepts other credential types, such as OAuth tokens. With no
            // accounts.txt, every request here gets the 401.
            var signedIn = credentials != null && File.Exists(accounts) && File.ReadAllLines(accounts)
                .Select(line => line.Split(new[] { '=' }, 2))
                .Any(pair => pair.Length == 2
                    && string.Equals(pair[0].Trim(), credentials.User, StringComparison.OrdinalIgnoreCase)
                    && pair[1] == credentials.Password);
            if (!signedIn)
            {
                throw new ServiceRequestException("The request failed. The remote server returned an error: (401) Unauthorized.");
            }

            // Any signed-in account reaches any existing mailbox, whether it is named directly or
            // by impersonation. Exchange refuses such requests unless the account holds access or
            // impersonation rights for that mailbox.
            var address = mailbox?.Address ?? service.ImpersonatedUserId?.Id ?? credentials.User;
            if (!Directory.Exists(MailboxDir(address)))
            {
                throw new ServiceResponseException("The SMTP address has no mailbox associated with it.");
            }

            return address.ToLowerInvariant();
        }

        public static string MailboxDir(string address)
        {
            return Path.Combine(MailboxesRoot, address.ToLowerInvariant());
        }

        // Folder ids: "<mailbox>|<relative folder path>"; item ids: "<mailbox>|<relative folder path>|<item>".
        public static string FolderDir(string mailbox, string relative)
        {
            return relative.Length == 0 ? MailboxDir(mailbox) : Path.Combine(MailboxDir(mailbox), relative.Replace('/', Path.DirectorySeparatorChar));
        }

        public static Folder LoadFolder(ExchangeService service, string mailbox, string relative)
        {
            var dir = FolderDir(mailbox, relative);
            if (!Directory.Exists(dir))
            {
                throw new ServiceResponseException("The specified folder could not be found in the store.");
            }

            var folder = new Folder(service) { Id = new FolderId(mailbox + "|" + relative) };
            var file = Path.Combine(dir, "folder.xml");
            if (File.Exists(file))
            {
                var xml = XElement.Load(file);
                folder.DisplayName = (string)xml.Attribute("DisplayName");
                folder.FolderClass = (string)xml.Attribute("FolderClass");
            }
            else
            {
                folder.DisplayName = "Top of Information Store";
            }

            folder.ChildFolderCount = Directory.GetDirectories(dir).Length;
            return folder;
        }

        public static List<Folder> ChildFolders(ExchangeService service, string mailbox, string relative)
        {
            return Directory.GetDirectories(FolderDir(mailbox, relative)).OrderBy(d => d, StringComparer.Ordinal)
                .Select(d => LoadFolder(service, mailbox, (relative.Length == 0 ? "" : relative + "/") + Path.GetFileName(d)))
                .ToList();
        }

        public static string CreateFolder(string mailbox, string parentRelative, string displayName, string folderClass)
        {
            var name = Guid.NewGuid().ToString("N");
            var relative = (parentRelative.Length == 0 ? "" : parentRelative + "/") + name;
            var dir = FolderDir(mailbox, relative);
            Directory.CreateDirectory(dir);
            new XElement("Folder", new XAttribute("DisplayName", displayName ?? ""), new XAttribute("FolderClass", folderClass ?? "IPF.Note"))
                .Save(Path.Combine(dir, "folder.xml"));
            return relative;
        }

        public static List<string> ItemIds(string mailbox, string relative)
        {
            return Directory.GetFiles(FolderDir(mailbox, relative), "*.item").OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => mailbox + "|" + relative + "|" + Path.GetFileNameWithoutExtension(f))
                .ToList();
        }

        public static string ItemFile(string uniqueId)
        {
            // Ids here are readable mailbox and folder paths joined by '|', whereas Exchange
            // issues opaque ids. An id that does not split into exactly three parts is rejected as
            // malformed.
            var parts = uniqueId.Split('|');
            if (parts.Length != 3)
            {
                throw new ServiceResponseException("Id is malformed.");
            }

            return Path.Combine(FolderDir(parts[0], parts[1]), parts[2] + ".item");
        }

        public static string MailboxOfId(string uniqueId)
        {
            return uniqueId.Split('|')[0];
        }

        public static Item LoadItem(ExchangeService service, ItemId id)
        {
            var file = ItemFile(id.UniqueId);
            if (!File.Exists(file))
            {
                throw new ServiceResponseException("The specified object was not found in the store.");
            }

            var xml = XElement.Load(file);
            var itemClass = (string)xml.Attribute("Class") ?? "IPM.Note";
            Item item;
            // Only the Contact, Appointment and Task prefixes pick a type. Every other class,
            // IPM.Post or IPM.DistList for example, loads as an EmailMessage, while Exchange binds
            // those to a PostItem or a ContactGroup.
            if (itemClass.StartsWith("IPM.Contact", StringComparison.OrdinalIgnoreCase))
            {
                item = new Contact(service);
            }
            else if (itemClass.StartsWith("IPM.Appointment", StringComparison.OrdinalIgnoreCase))
            {
                item = new Appointment(service);
            }
            else if (itemClass.StartsWith("IPM.Task", StringComparison.OrdinalIgnoreCase))
            {
                item = new Task(service);
            }
            else
            {
                item = new EmailMessage(service);
            }

            foreach (var property in xml.Elements("Property"))
            {
                item.Properties[(string)property.Attribute("Name")] = property.Value;
            }

            var mime = xml.Element("Mime");
            if (mime != null)
            {
                item.MimeContent = new MimeContent("UTF-8", Convert.FromBase64String(mime.Value));
            }

            item.Id = id;
            return item;
        }

        public static void SaveItem(Item item)
        {
            new XElement("Item",
                new XAttribute("Class", item.ItemClass ?? ""),
                item.MimeContent?.Content == null ? null : new XElement("Mime", Convert.ToBase64String(item.MimeContent.Content)),
                item.Properties.Select(p => new XElement("Property", new XAttribute("Name", p.Key), p.Value)))
                .Save(ItemFile(item.Id.UniqueId));
        }
    }
}
