/*
 * Row models for the drive and whole-disk list views. ItemSelected is the only property that
 * raises a change notification, and only when its value actually changes; all other properties are
 * plain values. DiskImageBackupModel fills them and reads them back for its size calculations.
 */
using System;

namespace IxteZo.DiskImage
{
    /// <summary>
    /// One drive row; sizes are display strings, while Bitlocked and BitlockedSize are copied from
    /// the service's drive data.
    /// </summary>
    public class DiskImgListViewDetails : NotifyProperty
    {
        private bool itemSelected;
        public bool ItemSelected
        {
            get { return itemSelected; }
            set
            {
                if (itemSelected != value)
                {
                    itemSelected = value;
                    RaisePropertyChanged("ItemSelected");
                }
            }
        }
        public string FileSystem { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string TotalSize { get; set; }
        public string FreeSpace { get; set; }
        public string DiskId { get; set; }
        public bool Bitlocked { get; set; }
        public long BitlockedSize { get; set; }
    }

    /// <summary>
    /// One whole-disk row; Size holds the raw byte count as text, which GetRequiredSizeHDD parses,
    /// while DiskSize holds the formatted display text.
    /// </summary>
    public class SystemImgListViewDetails : NotifyProperty
    {
        private bool itemSelected;
        public bool ItemSelected
        {
            get { return itemSelected; }
            set
            {
                if (itemSelected != value)
                {
                    itemSelected = value;
                    RaisePropertyChanged("ItemSelected");
                }
            }
        }
        public string DiskName { get; set; }
        public string Index { get; set; }
        public string MediaType { get; set; }
        public string DiskDeviceId { get; set; }
        public string DiskSize { get; set; }
        public string Size { get; set; }
        public string DiskType { get; set; }
        public string DiskId { get; set; }
    }
}
