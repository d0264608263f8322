/*
 * Reports the free and total space of a destination path to a bound view. DriveSizeCommand
 * receives the path as its parameter, and setQuota picks how to measure it. A path starting with a
 * backslash is measured with GetDiskFreeSpaceEx; other paths use DriveInfo, and mapped network
 * drives are checked through CheckMapDrive. IsReady is always set, but the two size texts are
 * updated only when ready, so a not-ready drive keeps the previous figures. Errors are swallowed
 * silently.
 */
using IDComponent.Utility;
using IDUserControlLib.ViewModels.BaseViewModels;
using IDUserControlLib.ViewModels.Utility;
using System;
using System.IO;
using System.Windows.Input;
using IDUserControlLib.ViewModels.Commands;

namespace BriveDor.ViewModels.UserControls.DriveSizeInfo
{
    class DriveSizeInfoViewModel : BaseViewModel
    {
        private bool isReady;
        private string availableSpace;
        private string totalSize;

        public bool IsReady
        {
            get { return isReady; }
            set
            {
                isReady = value;
                RaisePropertyChanged("IsReady");
            }
        }
        public string AvailableSpace
        {
            get { return availableSpace; }
            set
            {
                availableSpace = value;
                RaisePropertyChanged("AvailableSpace");
            }
        }
        public string TotalSize
        {
            get { return totalSize; }
            set
            {
                totalSize = value;
                RaisePropertyChanged("TotalSize");
            }
        }

        public ICommand DriveSizeCommand { get; private set; }
        public DriveSizeInfoViewModel()
        {
            DriveSizeCommand = new RelayCommand(DriveSizeCommandExecuted);
        }

        private void DriveSizeCommandExecuted(object destination)
        {
            try
            {
                // A null parameter is ignored; any other object is used through its ToString text.
                if (destination != null)
                {
                    setQuota(destination.ToString());
                }
            }
            catch { }
        }

        private void setQuota(string destination)
        {
            try
            {
                if (!destination.StartsWith(@"\"))
                {
                    DriveInfo d = new DriveInfo(destination);
                    // For a network drive, the trailing backslash is removed from the drive name
                    // before the connection check, so "Z:\" is checked as "Z:".
                    IsReady = d.DriveType == DriveType.Network ? CheckMapDrive.IsNetworkDriveConnected(d.Name.TrimEnd('\\')) : d.IsReady;
                    if (IsReady)
                    {
                        AvailableSpace = FormatBytes(d.AvailableFreeSpace);
                        TotalSize = FormatBytes(d.TotalSize);
                    }
                }
                else
                {
                    UInt64 i64FreeBytesToCaller = 0;
                    UInt64 i64TotalBytes = 0;
                    UInt64 i64FreeBytes = 0;
                    // The path is given exactly one trailing backslash, so "\\server\share" and
                    // "\\server\share\" are both queried as "\\server\share\". The total free
                    // bytes, not the caller's share, are shown.
                    IsReady = Util.GetDiskFreeSpaceEx(destination.TrimEnd('\\') + "\\", ref i64FreeBytesToCaller, ref i64TotalBytes, ref i64FreeBytes);
                    if (IsReady)
                    {
                        AvailableSpace = FormatBytes((long)i64FreeBytes);
                        TotalSize = FormatBytes((long)i64TotalBytes);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Divides by 1024 until the value is under 1024 or the unit reaches TB, then rounds to two
        /// decimals away from zero. It prints no decimals for whole numbers and one decimal when a
        /// single one is enough. For example, 1536 gives "1.5 KB", 1048576 gives "1 MB" and 1000
        /// gives "1000 B".
        /// </summary>
        private string FormatBytes(long bytes)
        {
            try
            {
                string[] Suffix = { "B", "KB", "MB", "GB", "TB" };
                double dblSByte = bytes;
                int currentSuffix = 0;
                // All the work is in the loop header: each pass moves one unit up and divides by
                // 1024.
                for (; dblSByte >= 1024 && currentSuffix < Suffix.Length - 1; currentSuffix++, dblSByte /= 1024)
                {
                }
                dblSByte = Math.Round(dblSByte, 2, MidpointRounding.AwayFromZero);

                return (dblSByte % 1 == 0) ? string.Format("{0:0} {1}", dblSByte, Suffix[currentSuffix]) : (((dblSByte * 10) % 1 == 0) ? string.Format("{0:0.0} {1}", dblSByte, Suffix[currentSuffix]) : string.Format("{0:0.##} {1}", dblSByte, Suffix[currentSuffix]));
            }
            catch
            {
                // If formatting fails, the raw byte count is shown in bytes.
                return string.Format("{0} B", bytes);               
            }
        }
    }
}
