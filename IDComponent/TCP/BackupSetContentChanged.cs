/*
 * Message describing a change to a user's backup set: which set, whether it is local, the kind of
 * change, the affected paths and where the request came from. Both constructors leave Items
 * non-null, and the full constructor also stores the contents text in the base message's Contents.
 */
using System.Collections.Generic;
using IDComponent.MFTEnumeration;

namespace IDComponent.TCP
{
    /// <summary>The content of a user's backup set changed (from the GUI, a context menu or remote management).</summary>
    public class BackupSetContentChanged : TCPMessage
    {
        public BackupSetContentChanged()
        {
            Items = new List<string>();
        }

        public BackupSetContentChanged(string userName, string backupSetName, bool isLocal, BackupSetChangeType changeType, List<string> items, string contents, EnumRequestSource requestSource)
        {
            UserName = userName;
            BackupSetName = backupSetName;
            IsLocal = isLocal;
            ChangeType = changeType;
            // A null items argument becomes an empty list, matching the parameterless constructor.
            Items = items ?? new List<string>();
            Contents = contents;
            RequestSource = requestSource;
        }

        public string UserName { get; set; }

        public string BackupSetName { get; set; }

        public bool IsLocal { get; set; }

        public BackupSetChangeType ChangeType { get; set; }

        public List<string> Items { get; set; }

        public EnumRequestSource RequestSource { get; set; }
    }
}
