using System;
using System.Linq;

namespace IDComponent.Utility
{
    // Member IxteZo needs from Util.
    public partial class Util
    {
        /// <summary>Writes the set's items given as text, one item a line.</summary>
        public bool WriteBackupSetContent(string setName, string userName, string content)
        {
            return WriteBackupSetContent(setName, userName, (content ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList(), 0, false, false);
        }
    }
}
