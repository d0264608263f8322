/*
 * View model of the map-drive sign-in dialog. ConnectCommand is enabled once a user name and UNC
 * path are set; it calls Connect and closes the dialog through RequestClose on success.
 * CancelCommand closes with Result false. Connect calls WNetAddConnection2 with the share and,
 * when asked, a drive letter, treats an existing letter or an existing session as connected, and
 * then saves the details through ObjUtil.SaveMapDriveDetails; failures go to ErrorMessage and the
 * trace.
 */
using System;
using System.Runtime.InteropServices;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.BaseViewModels;
using IDUserControlLib.ViewModels.Commands;

namespace IDUserControlLib.ViewModels.Folder_Selection
{
    /// <summary>
    /// Sign-in to a network share behind a mapped drive or UNC path: connects with the user's
    /// credentials and saves them as the drive's map details for later backups.
    /// </summary>
    public class MapDriveAuthWindowViewModel : BaseViewModel
    {
        private readonly bool mapDriveLetter;
        private string username;
        private string password;
        private string errorMessage;

        public MapDriveAuthWindowViewModel(string driveLetter, string uncPath, bool mapDriveLetter)
        {
            // Keeps only the letter, so Z:\ gives Z.
            MapDriveLetter = string.IsNullOrEmpty(driveLetter) ? string.Empty : driveLetter.Substring(0, 1);
            UNCPath = uncPath;
            // Decides whether Connect maps the letter or only opens the share.
            this.mapDriveLetter = mapDriveLetter;
            ConnectCommand = new RelayCommand(o => { if (Connect()) RequestClose?.Invoke(true); },
                o => !string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(UNCPath));
            CancelCommand = new RelayCommand(o => { Result = false; RequestClose?.Invoke(false); });
        }

        /// <summary>Raised when the dialog is done; true when the share was connected.</summary>
        public event Action<bool> RequestClose;

        public string MapDriveLetter { get; private set; }
        public string UNCPath { get; set; }
        public bool Result { get; private set; }
        public RelayCommand ConnectCommand { get; }
        public RelayCommand CancelCommand { get; }

        public string Username { get => username; set => SetProperty(ref username, value); }
        public string Password { get => password; set => SetProperty(ref password, value); }
        public string ErrorMessage { get => errorMessage; set => SetProperty(ref errorMessage, value); }

        /// <summary>Connects to the share with Username/Password; on success the credentials are saved.</summary>
        public bool Connect()
        {
            Result = false;
            try
            {
                var resource = new NETRESOURCE
                {
                    dwType = RESOURCETYPE_DISK,
                    lpLocalName = mapDriveLetter && MapDriveLetter.Length > 0 ? MapDriveLetter + ":" : null,
                    lpRemoteName = UNCPath.TrimEnd('\\')
                };
                int error = WNetAddConnection2(ref resource, Password, Username, 0);
                // Zero is success; 85 (letter already in use) and 1219 (a session to the server
                // under other credentials) are taken as connected too, so the details are still
                // saved.
                if (error != 0 && error != ERROR_ALREADY_ASSIGNED && error != ERROR_SESSION_CREDENTIAL_CONFLICT)
                {
                    // Win32Exception turns the code into the system's message text.
                    ErrorMessage = new System.ComponentModel.Win32Exception(error).Message;
                    ObjUtil.Write_Trace("MapDriveAuthWindowViewModel.Connect: " + UNCPath + " failed: " + ErrorMessage);
                    return false;
                }
                // LocalPath keeps the letter as Z: even when mapDriveLetter is false, and
                // RemotePath keeps UNCPath untrimmed.
                ObjUtil.SaveMapDriveDetails(new MapDetails
                {
                    Autenticate = 1,
                    LocalPath = MapDriveLetter.Length > 0 ? MapDriveLetter + ":" : string.Empty,
                    RemotePath = UNCPath,
                    UserName = Username,
                    Password = Password
                });
                Result = true;
            }
            catch (Exception ex)
            {
                // No network provider on this system (e.g. outside Windows).
                ErrorMessage = ex.Message;
                ObjUtil.Write_Trace("Error in MapDriveAuthWindowViewModel.Connect: " + ex.Message);
            }
            return Result;
        }

        private const int RESOURCETYPE_DISK = 1;
        private const int ERROR_ALREADY_ASSIGNED = 85;
        private const int ERROR_SESSION_CREDENTIAL_CONFLICT = 1219;

        /// <summary>
        /// Field order and Unicode strings follow the Windows NETRESOURCE structure; fields left
        /// unset go out as zero or null.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct NETRESOURCE
        {
            public int dwScope;
            public int dwType;
            public int dwDisplayType;
            public int dwUsage;
            public string lpLocalName;
            public string lpRemoteName;
            public string lpComment;
            public string lpProvider;
        }

        /// <summary>
        /// Flags 0 means the connection is not remembered for later sign-ins.
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetAddConnection2(ref NETRESOURCE netResource, string password, string username, int flags);
    }
}
