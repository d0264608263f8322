// Stand-in for the EWS managed API's folders, ids, views and search results, over the local mailbox store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public class FolderId
    {
        internal FolderId(string uniqueId)
        {
            UniqueId = uniqueId;
        }

        public FolderId(WellKnownFolderName folderName)
        {
            FolderName = folderName;
        }

        public FolderId(WellKnownFolderName folderName, Mailbox mailbox)
        {
            FolderName = folderName;
            Mailbox = mailbox;
        }

        public string UniqueId { get; }
        public WellKnownFolderName? FolderName { get; }
        public Mailbox Mailbox { get; }

        public override string ToString() => UniqueId ?? FolderName.ToString();
    }

    public class ItemId
    {
        public ItemId(string uniqueId)
        {
            UniqueId = uniqueId;
        }

        public string UniqueId { get; }

        public override string ToString() => UniqueId;
    }

    public class FolderView
    {
        public FolderView(int pageSize)
        {
            PageSize = pageSize;
        }

        public int PageSize { get; set; }
        public int Offset { get; set; }
    }

    public class ItemView
    {
        public ItemView(int pageSize) : this(pageSize, 0, OffsetBasePoint.Beginning)
        {
        }

        public ItemView(int pageSize, int offset, OffsetBasePoint offsetBasePoint)
        {
            PageSize = pageSize;
            Offset = offset;
            OffsetBasePoint = offsetBasePoint;
        }

        public int PageSize { get; set; }
        public int Offset { get; set; }
        public OffsetBasePoint OffsetBasePoint { get; set; }
    }

    public class FindFoldersResults : IEnumerable<Folder>
    {
        /// <summary>
        /// Holds only the folders; the library's FindFoldersResults also reports TotalCount,
        /// MoreAvailable and NextPageOffset.
        /// </summary>
        internal FindFoldersResults(List<Folder> folders)
        {
            Folders = folders;
        }

        public List<Folder> Folders { get; }

        public IEnumerator<Folder> GetEnumerator() => Folders.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class FindItemsResults<TItem> : IEnumerable<TItem> where TItem : Item
    {
        internal FindItemsResults(List<TItem> items, bool moreAvailable)
        {
            Items = items;
            MoreAvailable = moreAvailable;
        }

        public List<TItem> Items { get; }
        public bool MoreAvailable { get; }

        public IEnumerator<TItem> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Folder
    {
        private readonly ExchangeService service;

        public Folder(ExchangeService service)
        {
            this.service = service;
        }

        public FolderId Id { get; internal set; }
        public string DisplayName { get; set; }
        public string FolderClass { get; set; }
        public int ChildFolderCount { get; internal set; }

        private string Mailbox => Id.UniqueId.Split('|')[0];
        private string Relative => Id.UniqueId.Split('|')[1];

        public static Folder Bind(ExchangeService service, FolderId id)
        {
            if (id.UniqueId != null)
            {
                var mailbox = MailStore.Authorize(service, new Mailbox(id.UniqueId.Split('|')[0]));
                return MailStore.LoadFolder(service, mailbox, id.UniqueId.Split('|')[1]);
            }

            var address = MailStore.Authorize(service, id.Mailbox);
            if (id.FolderName != WellKnownFolderName.MsgFolderRoot)
            {
                // Other well-known names resolve to a child of the root whose display name equals
                // the enum name, ignoring case; the library binds the distinguished folder
                // whatever its display name.
                var match = MailStore.ChildFolders(service, address, "").FirstOrDefault(f => string.Equals(f.DisplayName, id.FolderName.ToString(), StringComparison.OrdinalIgnoreCase));
                if (match == null)
                {
                    throw new ServiceResponseException("The specified folder could not be found in the store.");
                }

                return match;
            }

            return MailStore.LoadFolder(service, address, "");
        }

        public void Load()
        {
            var fresh = MailStore.LoadFolder(service, Mailbox, Relative);
            DisplayName = fresh.DisplayName;
            FolderClass = fresh.FolderClass;
            ChildFolderCount = fresh.ChildFolderCount;
        }

        public FindFoldersResults FindFolders(FolderView view)
        {
            MailStore.Authorize(service, new Mailbox(Mailbox));
            return new FindFoldersResults(MailStore.ChildFolders(service, Mailbox, Relative).Skip(view.Offset).Take(view.PageSize).ToList());
        }

        public FindItemsResults<Item> FindItems(ItemView view)
        {
            MailStore.Authorize(service, new Mailbox(Mailbox));
            var ids = MailStore.ItemIds(Mailbox, Relative);
            // OffsetBasePoint is not read, so Offset always counts from the start of the list; the
            // library counts from the end when it is End.
            var page = ids.Skip(view.Offset).Take(view.PageSize).Select(id => MailStore.LoadItem(service, new ItemId(id))).ToList();
            return new FindItemsResults<Item>(page, view.Offset + page.Count < ids.Count);
        }

        public void Save(FolderId parentFolderId)
        {
            var parent = Bind(service, parentFolderId);
            var relative = MailStore.CreateFolder(parent.Mailbox, parent.Relative, DisplayName, FolderClass);
            Id = new FolderId(parent.Mailbox + "|" + relative);
        }

        public void Save(WellKnownFolderName parentFolderName)
        {
            Save(new FolderId(parentFolderName));
        }
    }
}
