using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace IDComponent.Utility
{
    // Members 017 (RemoteManage) and 018 (IxteZo) need that the util owner's files don't hold.
    public partial class Util
    {
        /// <summary>Writes the set's items given as text, one item a line.</summary>
        public bool WriteBackupSetContent(string setName, string userName, string content)
        {
            return WriteBackupSetContent(setName, userName, (content ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList(), 0, false, false);
        }
    }
}
