/*
 * A plain data record for one activity log row: what was done, to which backup set, how long it
 * took, its status and file count, when it happened, a file path, and selection and image state.
 */
using System;

namespace IxteZo.ActivityLog
{
    public class ActivityLogWindowDetails
    {
        public string Operation { get; set; }
        public string BackupSetName { get; set; }
        public string Duration { get; set; }
        public string Status { get; set; }
        public int Files { get; set; }
        public DateTime DateTime { get; set; }
        public string FilePath { get; set; }
        public bool IsSelected { get; set; }
        public int ImageIndex { get; set; }
    }
}
