/*
 * Message naming a backup set, its user and the paths added to it; each constructor leaves Items
 * as a list, so receivers can enumerate it.
 */
using System.Collections.Generic;

namespace IDComponent.TCP
{
    /// <summary>Items were added to a backup set from the Explorer context menu.</summary>
    public class BackupSetChangedFromContextMenu : TCPMessage
    {
        public BackupSetChangedFromContextMenu()
        {
            Items = new List<string>();
        }

        public BackupSetChangedFromContextMenu(string backupSetName, List<string> items, string profileName, string userName)
        {
            BackupSetName = backupSetName;
            Items = items ?? new List<string>();
            ProfileName = profileName;
            UserName = userName;
        }

        public string BackupSetName { get; set; }

        /// <summary>
        /// Only the constructors substitute an empty list; the setter still accepts null.
        /// </summary>
        public List<string> Items { get; set; }

        public string UserName { get; set; }
    }
}
