/*
 * Holds the values entered to sign in to a Wi-Fi storage device: user name, password, the share to
 * use and the drive letter to map it to. The constructor fills the lists of shares and free drive
 * letters and picks a default for each. The four editable values are set through BaseViewModel's
 * SetProperty, while the device path, the selection flag and both lists stay fixed after
 * construction.
 */
using System.Collections.Generic;
using System.Linq;
using BriveDor.ViewModels.BaseViewModels;
using IDComponent.Utility;

namespace BriveDor.ViewModels.Utility
{
    /// <summary>
    /// Sign-in to a Wi-Fi storage device (WifiConnection): the device's user and password and,
    /// when it offers several shares, which share to map to which free drive letter.
    /// </summary>
    public class WifiLoginWindowViewModel : BaseViewModel
    {
        private string userName = string.Empty;
        private string password = string.Empty;
        private string remotePath = string.Empty;
        private string mappedDrive = string.Empty;

        public WifiLoginWindowViewModel(string devicePath, bool isSelectionRequired, List<string> shares)
        {
            DevicePath = devicePath;
            IsSelectionRequired = isSelectionRequired;
            // A null share list becomes an empty one, so Shares is never null and RemotePath falls
            // back to an empty string.
            Shares = shares ?? new List<string>();
            // Each free letter gets a colon, e.g. "E" becomes "E:".
            DriveLetters = Util.GetFreeDriveLetters().Select(letter => letter + ":").ToList();
            RemotePath = Shares.FirstOrDefault() ?? string.Empty;
            // Defaults to the last free letter: with D through Z free, MappedDrive starts as "Z:".
            // With no free letter it is empty.
            MappedDrive = DriveLetters.LastOrDefault() ?? string.Empty;
        }

        public string DevicePath { get; }
        /// <summary>
        /// Only stored here.
        /// </summary>
        public bool IsSelectionRequired { get; }
        public List<string> Shares { get; }
        public List<string> DriveLetters { get; }

        public string UserName
        {
            get { return userName; }
            set { SetProperty(ref userName, value); }
        }

        public string Password
        {
            get { return password; }
            set { SetProperty(ref password, value); }
        }

        public string RemotePath
        {
            get { return remotePath; }
            set { SetProperty(ref remotePath, value); }
        }

        public string MappedDrive
        {
            get { return mappedDrive; }
            set { SetProperty(ref mappedDrive, value); }
        }
    }
}
