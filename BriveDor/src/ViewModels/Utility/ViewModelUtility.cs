/*
 * Keeps a shared map from drive name to drive type, kept current by a polling timer, and adds
 * path, name-formatting and OS-version helpers for view models, plus a class that connects to a
 * wireless storage device and maps its share to a drive letter. The static constructor builds the
 * backup-set names, then starts a two-second timer whose ticks compare the drive list with the
 * previous snapshot and add or remove map entries, and then fills the map once. WifiConnection
 * first tries a device with empty credentials, retries with saved or fallback credentials, opens a
 * login dialog when needed, and saves the resulting mapping before returning a DriveDetails.
 */
using IDComponent.Utility;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.Views.Windows;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IDUserControlLib.ViewModels.Utility;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using Path = System.IO.Path;
using ConnectionStatus = NetworkResourceEnumerator.ConnectionStatus;



namespace BriveDor.ViewModels.Utility
{
    internal static class ViewModelUtility
    {
        /// <summary>
        /// Maps each drive's root name as DriveInfo.Name reports it, such as C:\, to the type this
        /// class assigns it. UpdateDrivesInfo, AddNewDrive and RemoveDrive write it, and DrivesInfo
        /// exposes it.
        /// </summary>
        static readonly Dictionary<string, DriveType> drivesInfo = new Dictionary<string, DriveType>();

        /// <summary>
        /// A field initializer creates this, so it exists before the static constructor body runs.
        /// It supplies the removable-drive test and the APPDATA_PATH and IBCOMMON values used by
        /// the path helpers.
        /// </summary>
        internal static Util IdComponentUtility = new Util(CurrentUserData.AppPath, CurrentUserData.ExePath);

        /// <summary>
        /// Longest name FormatFileName returns unchanged; longer names are cut to about this
        /// length.
        /// </summary>
        private static int ALLOWED_LENGTH = 110;

        /// <summary>
        /// Drive snapshot from the previous timer tick, compared by Name against the next one.
        /// </summary>
        private static DriveInfo[] previousDrives;

        public static Util ObjUtil { get; set; }

        /// <summary>
        /// Order of setup: the backup-set names come first, then ObjUtil is assigned, so that the
        /// catch blocks of the drive watcher and the map can trace, and then the watcher is started
        /// and the map filled.
        /// </summary>
        static ViewModelUtility()
        {
            LocalBackupSetName = "LocalBackupSet_" + CurrentUserData.ProfileName;
            ExpressBackupSetName = "ExpressBackupSet_" + CurrentUserData.ProfileName;
            MappedDriveBackupSetName = "MappedDriveBackupSet_Online_" + CurrentUserData.ProfileName;
            DefaultBackupSetName = "Default BackupSet_" + CurrentUserData.ProfileName;
            // Unlike IdComponentUtility, this instance also receives the current profile name with
            // its special characters stripped.
            ObjUtil = new Util(Util.GetAppDataPath(), AppDomain.CurrentDomain.BaseDirectory, Util.StripSpecialChars(Util.GetCurrentProfilename()));
            InitiateDriveWatcher();
            UpdateDrivesInfo();
        }

        /// <summary>
        /// Creates a Timer object that will invoke the checker function every 2 sec to look for a new or removed drive
        /// </summary>
        private static void InitiateDriveWatcher()
        {
            try
            {
                // The first snapshot is taken before the timer starts, so drives already present
                // are not reported as new on the first tick; UpdateDrivesInfo records those
                // instead.
                previousDrives = DriveInfo.GetDrives();
                // System.Timers.Timer raises Elapsed every 2000 ms on a thread-pool thread, so the
                // map is changed off the UI thread.
                Timer driveRefreshTimer = new Timer(2000);
                driveRefreshTimer.Elapsed += CheckForNewDrives;
                driveRefreshTimer.Start();
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in InitiateDriveWatcher()" + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Looks for new drives or removed drives.
        /// </summary>
        private static void CheckForNewDrives(object sender, ElapsedEventArgs e)
        {
            try
            {
                var currentDrives = DriveInfo.GetDrives(); // look for a new drive
                // A drive is new when no drive with the same Name was in the previous snapshot.
                // For example, previous C:\ and D:\ with current C:\, D:\ and E:\ gives E:\ only.
                var newDrives = currentDrives.Where(cd => !previousDrives.Any(pd => pd.Name == cd.Name)).ToArray();
                if (newDrives.Length != 0) // New drive found
                {
                    // Adding runs as a task that is not awaited, so this tick goes on to the
                    // removal check and the snapshot update without waiting for it.
                    Task.Run(() => { AddNewDrive(newDrives.ToArray()); });
                }

                // Removal is looked for only when the current list is shorter than the previous
                // one. Removed drives are those in the old snapshot whose Name is missing from the
                // new one.
                if (currentDrives.Length < previousDrives.Length)// check for removed drive
                {
                    RemoveDrive(previousDrives.Where(cd => !currentDrives.Any(pd => pd.Name == cd.Name)).ToArray().ToArray());
                }
                // The snapshot is replaced after both checks, so each change is reported on one
                // tick only.
                previousDrives = currentDrives;
            }
            catch (Exception ex)
            {
                // If a tick fails before the snapshot is replaced, the old snapshot stays and the
                // same comparison is made again on the next tick.
                ObjUtil.Write_UITrace("Error in CheckForNewDrives()" + ex.Message.ToString());
            }
        }

        /// <summary>
        /// To update the available drive list info.
        /// </summary>
        internal static void UpdateDrivesInfo()
        {
            try
            {
                // The map is rebuilt only when its entry count differs from the current drive
                // count; when the counts are equal it is left as it is.
                if (drivesInfo.Count != DriveInfo.GetDrives().Length)
                {
                    // Clearing first lets the loop use Add without meeting keys from the previous
                    // contents.
                    drivesInfo.Clear();
                    foreach (DriveInfo item in DriveInfo.GetDrives())
                    {

                        // Classification order matters. A drive reported as Network or Removable
                        // keeps that type. Any other drive that IsRemovableDrive flags is stored
                        // as Removable, so a drive Windows reports as Fixed can end up Removable.
                        // Only after that do Fixed drives and the remaining types keep their own
                        // DriveType.
                        if (item.DriveType == DriveType.Network)
                        {
                            drivesInfo.Add(item.Name, DriveType.Network);
                        }
                        else if (item.DriveType == DriveType.Removable)
                        {
                            drivesInfo.Add(item.Name, DriveType.Removable);
                        }
                        else if (IdComponentUtility.IsRemovableDrive(item.Name))
                        {
                            drivesInfo.Add(item.Name, DriveType.Removable);
                        }
                        else if (item.DriveType == DriveType.Fixed)
                        {
                            drivesInfo.Add(item.Name, DriveType.Fixed);
                        }
                        else
                        {
                            drivesInfo.Add(item.Name, item.DriveType);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in UpdateDrivesInfo()" + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Adds a new drive with drive matters to a static Dictionary.
        /// </summary>
        /// <param name="drives">Drive Info array</param>
        internal static void AddNewDrive(DriveInfo[] drives)
        {
            try
            {
                ObjUtil.Write_UITrace("Started adding new drive info");

                // Dictionary.Add throws for a name already in the map. The catch below handles it,
                // so drives after that one in the array are not added.
                for (int i = 0; i < drives.Count(); i++)
                {
                    // Uses the same classification order as UpdateDrivesInfo, so a drive gets the
                    // same type whichever method records it.
                    if (drives[i].DriveType == DriveType.Network)
                    {
                        drivesInfo.Add(drives[i].Name, DriveType.Network);
                    }
                    else if (drives[i].DriveType == DriveType.Removable)
                    {
                        drivesInfo.Add(drives[i].Name, DriveType.Removable);
                    }
                    else if (IdComponentUtility.IsRemovableDrive(drives[i].Name))
                    {
                        drivesInfo.Add(drives[i].Name, DriveType.Removable);
                    }
                    else if (drives[i].DriveType == DriveType.Fixed)
                    {
                        drivesInfo.Add(drives[i].Name, DriveType.Fixed);
                    }
                    else
                    {
                        drivesInfo.Add(drives[i].Name, drives[i].DriveType);
                    }
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AddNewDrive()" + ex.Message.ToString());
            }
            finally
            {
                // Runs after both a completed loop and a caught error, so the trace marks the end
                // of each add attempt.
                ObjUtil.Write_UITrace("completed adding new drive info");
            }
        }

        /// <summary>
        /// Removes the given drive from the static drives collection.
        /// </summary>
        /// <param name="drives">Drive info array</param>
        internal static void RemoveDrive(DriveInfo[] drives)
        {
            try
            {
                // Dictionary.Remove returns false for a name not in the map, so passing a drive
                // that was never recorded changes nothing.
                for (int i = 0; i < drives.Count(); i++)
                {
                    drivesInfo.Remove(drives[i].Name);
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RemoveDrive()" + ex.Message.ToString());
            }
            finally
            {
                ObjUtil.Write_UITrace("completed removing drive info");
            }
        }

        internal static IDComponent.Utility.DeviceInfo GetDeviceInfo()
        {
            // Looks up the device information for the current user through the shared
            // IdComponentUtility instance.
            return IdComponentUtility.GetDeviceInfo(CurrentUserData.Username);
        }

        internal static string GetBackupSetFileName(string BackupSetName)
        {
            return IdComponentUtility.APPDATA_PATH + IdComponentUtility.IBCOMMON + "\\" + CurrentUserData.Username + "\\" + IdComponentUtility.GetBackupsetFilename(BackupSetName, CurrentUserData.Username, false);
        }

        internal static void WriteRestoreSetData(List<string> restoreContent, string fileName)
        {
            // Writes the lines as UTF-16 (Encoding.Unicode) to name.txt, the same per-user path
            // that GetRestoreSetDataFileName returns for that name.
            SecureFile.WriteAllLines(IdComponentUtility.APPDATA_PATH + IdComponentUtility.IBCOMMON + "\\" + CurrentUserData.Username + "\\" + fileName + ".txt", restoreContent, Encoding.Unicode);
        }

        internal static string GetStreamingFilePath(string filename)
        {
            // Uses the same per-user folder as the other helpers, but keeps the name as given,
            // with no extension added.
            return IdComponentUtility.APPDATA_PATH + IdComponentUtility.IBCOMMON + "\\" + CurrentUserData.Username + "\\" + filename;
        }

        internal static string GetRestoreSetDataFileName(string RestoreFileName)
        {
            return IdComponentUtility.APPDATA_PATH + IdComponentUtility.IBCOMMON + "\\" + CurrentUserData.Username + "\\" + RestoreFileName + ".txt";
        }

        internal static Dictionary<string, DriveType> DrivesInfo
        {
            get
            {
                // Returns the shared dictionary itself rather than a copy, so callers see later
                // changes made from the timer's thread.
                return ViewModelUtility.drivesInfo;
            }
        }

        /// <summary>
        /// Maps a type key to one of the names built in the static constructor.
        /// ExpressBackupSetName has no key here, and any unknown key yields an empty string.
        /// </summary>
        internal static string GetBackupSetName(string backupSetType)
        {
            string backupSetName = string.Empty;
            switch (backupSetType)
            {
                case "defaultBackupSet":
                    backupSetName = DefaultBackupSetName;
                    break;
                case "mappedDiveBackupSet":
                    backupSetName = MappedDriveBackupSetName;
                    break;
                case "localBackupSet":
                    backupSetName = LocalBackupSetName;
                    break;
            }
            return backupSetName;
        }
        /// <summary>
        /// Set once in the static constructor from the profile name; for example, profile Home
        /// gives LocalBackupSet_Home.
        /// </summary>
        internal static readonly string LocalBackupSetName;
        internal static readonly string MappedDriveBackupSetName;
        internal static readonly string DefaultBackupSetName;
        internal static readonly string ExpressBackupSetName;

        /// <summary>
        /// Null, empty or whitespace-only input gives an empty string. A longer name keeps its
        /// first 55 characters (110 / 2) and its last 47 (55 - 8) around " . . . ". A 200-character
        /// name therefore becomes 55 + 7 + 47 = 109 characters, while a name of exactly 110 is
        /// returned whole.
        /// </summary>
        internal static string FormatFileName(string fileName)
        {
            if (String.IsNullOrEmpty(fileName) || String.IsNullOrWhiteSpace(fileName))
            {
                return string.Empty;
            }
            else if (fileName.Length > ALLOWED_LENGTH)
            {
                string firsthalf = fileName.Substring(0, ALLOWED_LENGTH / 2);
                string secondhalf = fileName.Substring(fileName.Length - ((ALLOWED_LENGTH / 2) - 8));
                return (firsthalf + " . . . " + secondhalf);
            }
            else
            {
                return fileName;
            }
        }

        /// <summary>
        /// Names up to 25 characters come back unchanged. A 40-character name becomes its first 25
        /// characters followed by " . . .", 31 characters in all. Null, empty or whitespace-only
        /// input gives an empty string.
        /// </summary>
        internal static string FormatBackupsetName(string fileName)
        {
            if (String.IsNullOrEmpty(fileName) || String.IsNullOrWhiteSpace(fileName))
            {
                return string.Empty;
            }
            else if (fileName.Length > 25)
            {
                return (fileName.Substring(0, 25) + " . . .");
            }
            else
            {
                return fileName;
            }
        }

        internal static string GetVSSTempPath(Util objUtil, Client.Utility.GlobalOperation GlobalOp)
        {
            string VSSDIR = "";
            try
            {
                // Read_File_Line fills VSSDIR through its ref parameter, using the OPENFILEPATH
                // file in the user's IBCOMMON folder under GlobalOp.sAppPath. That folder name is
                // a literal here, unlike the IBCOMMON value the helpers above use. Any exception
                // yields an empty string instead of propagating.
                objUtil.Read_File_Line(GlobalOp.sAppPath + "IBCOMMON\\" + GlobalOp.sUsername + "\\", ClientConstants.OPENFILEPATH, ref VSSDIR);
                return VSSDIR;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// verInfo 1 returns the platform enum value, 2 the major version and 3 the minor version.
        /// Any other value, or an exception, returns 0.
        /// </summary>
        public static long GetVersion(int verInfo)
        {
            try
            {
                long result = 0L;
                OperatingSystem os = Environment.OSVersion;
                System.Version vs = os.Version;
                if (verInfo == 1)
                    result = (int)os.Platform;
                else if (verInfo == 2)
                    result = vs.Major;
                else if (verInfo == 3)
                    result = vs.Minor;
                return result;
            }
            catch
            {
                return 0L;
            }
        }
    }

    /// <summary>
    /// Connects to wireless storage devices and maps their shares to drive letters. Each instance
    /// holds its own Util built with the current profile name.
    /// </summary>
    internal class WifiConnection : ViewModels.BaseViewModels.BaseViewModel
    {
        Util objUtil;
        public WifiConnection()
        {
            objUtil = new Util(CurrentUserData.AppPath, CurrentUserData.ExePath, Util.StripSpecialChars(Util.GetCurrentProfilename()));
        }

        /// <summary>
        /// Authenticates against the gateway of the currently connected wireless network, so those
        /// details replace the wifidevice argument. It mounts a share, shows WifiLoginWindow when
        /// credentials are refused or a share must be chosen, then saves the mapping and returns a
        /// NAS DriveDetails. It returns null when the dialog is cancelled or an exception is
        /// caught.
        /// </summary>
        public DriveDetails ConnectToWifi(IDComponent.Wifi.WifiDetails wifidevice, IDComponent.Utility.DriveDetails drivedetails)
        {
            try
            {
                string wifipath = string.Empty;
                var wifiConnection = wifidevice;
                wifiConnection = IDComponent.Wifi.WifiManager.Instance.GetConnectedWifiDetails();
                // The UNC root is two backslashes followed by the gateway IP of the live
                // connection.
                wifipath = "\\\\" + wifiConnection.GatewayIP;
                bool isLoginwindoeRquired = false, isSelectionWindoeRquired = false;
                List<string> shares = new List<string>();
                string mappingDrive = string.Empty, remotepath = string.Empty, devicepath = string.Empty, password = string.Empty;
                IDComponent.Utility.MapDetails mapDet = objUtil.GetWifiDetails();
                // The first attempt uses an empty user name and password.
                ConnectionStatus status = IDComponent.Wifi.WifiManager.Instance.AuthenicateWifiDevice(wifipath, devicepath, password, out shares);
                if (status == ConnectionStatus.AuthenticationFailed || status == ConnectionStatus.InvalidUserNameOrPassword)
                {
                    // On the retry, the saved user name and password are used only when the saved
                    // record's LocalPath matches this network's SSID, ignoring case. Otherwise the
                    // retry uses user admin with the still-empty password.
                    if (mapDet != null && mapDet.LocalPath.Equals(wifiConnection.SSID, StringComparison.InvariantCultureIgnoreCase))
                    {
                        devicepath = mapDet.UserName;
                        password = mapDet.Password;
                    }
                    else
                    {
                        devicepath = "admin";
                    }
                    status = IDComponent.Wifi.WifiManager.Instance.AuthenicateWifiDevice(wifipath, devicepath, password, out shares);
                }

                switch (status)
                {
                    case ConnectionStatus.Success:
                        {
                            // With exactly one share, the last entry of the free-letter list and
                            // that share are chosen here. With several shares, mappingDrive stays
                            // empty until the selection dialog supplies it.
                            if (shares.Count > 0)
                            {
                                if (shares.Count == 1)
                                {
                                    var remDetails = IDComponent.Utility.Util.GetFreeDriveLetters();
                                    mappingDrive = remDetails[remDetails.Count - 1] + ":";
                                    remotepath = shares[0];
                                }

                                // The loop stops at the first share whose mount returns a
                                // refused-credentials, Success or AlreadyConnected status. Any
                                // other status moves on to the next share.
                                foreach (var folder in shares)
                                {
                                    bool IsErrormessage = false;


                                    ConnectionStatus mounStatus = IDComponent.Wifi.WifiManager.Instance.MountWifiDevice(mappingDrive, folder, devicepath, password);
                                    // A refused mount switches to the saved or admin credentials,
                                    // using the same SSID match as the authentication retry.
                                    if (mounStatus == ConnectionStatus.AuthenticationFailed || mounStatus == ConnectionStatus.InvalidUserNameOrPassword)
                                    {
                                        if (mapDet != null && mapDet.LocalPath.Equals(wifiConnection.SSID, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            devicepath = mapDet.UserName;
                                            password = mapDet.Password;
                                        }
                                        else
                                        {
                                            devicepath = "admin";
                                        }
                                    }
                                    mounStatus = IDComponent.Wifi.WifiManager.Instance.MountWifiDevice(mappingDrive, folder, devicepath, password);

                                    switch (mounStatus)
                                    {
                                        case ConnectionStatus.AuthenticationFailed:
                                        case ConnectionStatus.InvalidUserNameOrPassword:
                                            isLoginwindoeRquired = true;
                                            IsErrormessage = true;
                                            break;
                                        case ConnectionStatus.Success:
                                        case ConnectionStatus.AlreadyConnected:
                                            // A successful mount still sets the selection flag
                                            // when there is more than one share, so the user picks
                                            // which share to map.
                                            if (shares.Count > 1)
                                            {
                                                isSelectionWindoeRquired = true;
                                            }
                                            IsErrormessage = true;
                                            break;
                                    }
                                    if (IsErrormessage) break;
                                }
                                break;
                            }
                            else
                            {
                                // Success with an empty share list also leads to the login dialog.
                                isLoginwindoeRquired = true;
                                break;
                            }
                        }
                    case ConnectionStatus.AuthenticationFailed:
                    case ConnectionStatus.InvalidUserNameOrPassword:
                        {
                            isLoginwindoeRquired = true;
                            break;
                        }
                    // This case and the next two show a localized failure message without setting
                    // either dialog flag.
                    case ConnectionStatus.IsRemoteStorageConnection:
                        {
                            BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_WIFI_NOT_A_STORAGE"), PopupType.Failure, WindowType.OK, false);
                            break;
                        }
                    case ConnectionStatus.FailedToAccess:
                        {
                            BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_WIFI_CANNOT_ACCESS"), PopupType.Failure, WindowType.OK, false);
                            break;
                        }
                    case ConnectionStatus.Failure:
                        {
                            BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_WIFI_CONNECT_ERROR"), PopupType.Failure, WindowType.OK, false);
                            break;
                        }
                }
                if (isLoginwindoeRquired || isSelectionWindoeRquired)
                {
                    // The dialog starts with the current user name and password. Its drive, share
                    // and credentials are taken only when it closes with _status set; otherwise
                    // the method returns null without saving anything.
                    WifiLoginWindow wndWLogin = new WifiLoginWindow(wifipath, isSelectionWindoeRquired, shares);
                    var loginVM = (WifiLoginWindowViewModel)wndWLogin.DataContext;
                    loginVM.UserName = devicepath;
                    loginVM.Password = password;
                    wndWLogin.ShowDialog();
                    if (wndWLogin._status)
                    {
                        mappingDrive = loginVM.MappedDrive;
                        remotepath = loginVM.RemotePath;
                        devicepath = loginVM.UserName;
                        password = loginVM.Password;
                    }
                    else
                    {
                        return null;
                    }
                }
                // The same record is saved twice: first with the drive letter as LocalPath, then
                // with the SSID as LocalPath, which is the form the SSID comparison against
                // GetWifiDetails expects.
                IDComponent.Utility.MapDetails mapDetails = new IDComponent.Utility.MapDetails();
                mapDetails.Autenticate = 1;
                // Only the first character of mappingDrive is kept, so any value starting with the
                // letter Z is stored as Z:.
                mapDetails.LocalPath = mappingDrive[0].ToString() + ":";
                mapDetails.RemotePath = remotepath;
                mapDetails.UserName = devicepath;
                mapDetails.Password = password;
                objUtil.SaveMapDriveDetails(mapDetails);
                if (wifiConnection != null)
                {
                    mapDetails.LocalPath = wifiConnection.SSID;
                    objUtil.SaveWifiDetails(mapDetails);
                }
                // The display name is the device name followed by the letter in brackets, such as
                // MyNAS [Z]. The path passed on is mappingDrive as it stands.
                return new DriveDetails(string.Format("{0} [{1}]", drivedetails.DisplayName, mappingDrive[0].ToString()), mappingDrive, DriveConnectionType.NASDevice);
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in WifiConnection.ConnectToWifi " + ex.Message.ToString());
            }
            return null;
        }
        /// <summary>
        /// Follows the same flow as the overload above, but for the device path in
        /// drivedetails.Path instead of the connected network's gateway. Saved credentials are
        /// matched against the device's DisplayName rather than an SSID, and each share tried gets
        /// its own free drive letter.
        /// </summary>
        public DriveDetails ConnectToWifi(IDComponent.Utility.DriveDetails drivedetails, Dictionary<string, string> dictMappedPaths)
        {
            try
            {
                string wifipath = string.Empty;
                wifipath = drivedetails.Path;
                bool isLoginwindoeRquired = false, isSelectionWindoeRquired = false;
                List<string> shares = new List<string>();
                string mappingDrive = string.Empty, remotepath = string.Empty, devicepath = string.Empty, password = string.Empty;
                int driveletterCount = 0;
                IDComponent.Utility.MapDetails mapDet = objUtil.GetWifiDetails();
                // The first attempt uses empty credentials. On refusal, ConnectToWifiDevice runs
                // before authenticating again, and the second authentication's status replaces the
                // status it returns.
                ConnectionStatus status = IDComponent.Wifi.WifiManager.Instance.AuthenicateWifiDevice(wifipath, "", "", out shares);
                if (status == ConnectionStatus.AuthenticationFailed || status == ConnectionStatus.InvalidUserNameOrPassword)
                {
                    if (mapDet != null && mapDet.LocalPath.Equals(drivedetails.DisplayName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        devicepath = mapDet.UserName;
                        password = mapDet.Password;
                    }
                    else
                    {
                        devicepath = "admin";
                    }
                    status = IDComponent.Wifi.WifiManager.Instance.ConnectToWifiDevice(wifipath);
                    status = IDComponent.Wifi.WifiManager.Instance.AuthenicateWifiDevice(wifipath, devicepath, password, out shares);
                }
                switch (status)
                {
                    case ConnectionStatus.Success:
                        {
                            if (shares.Count > 0)
                            {
                                // Letters are taken from the end of the free-letter list, one per
                                // share tried. With free letters E, F and Z, the first share gets
                                // Z: and the second gets F:.
                                var remDetails = IDComponent.Utility.Util.GetFreeDriveLetters();
                                remotepath = shares[0];
                                foreach (var folder in shares)
                                {
                                    bool IsErrormessage = false;
                                    mappingDrive = remDetails[remDetails.Count - (++driveletterCount)] + ":";
                                    // If a share's path appears as a value in dictMappedPaths,
                                    // compared as exact strings, the first matching entry's key is
                                    // disconnected and its share connection closed before mounting
                                    // on the new letter.
                                    if (dictMappedPaths.Values.Any(item => (item == folder)))
                                    {
                                        var ns = new NetworkResourceEnumerator.NetResourceEnum();
                                        ns.DisconnectMappedDrive(dictMappedPaths.Where(item => item.Value == folder).First().Key);
                                        ns.CloseSharedPathConnection(dictMappedPaths.Where(item => item.Value == folder).First().Value);
                                    }
                                    ConnectionStatus mconStatus = IDComponent.Wifi.WifiManager.Instance.MountWifiDevice(mappingDrive, folder, devicepath, password);
                                    // Here the mount is repeated only after a refused attempt,
                                    // using the saved or admin credentials chosen by the
                                    // DisplayName match.
                                    if (mconStatus == ConnectionStatus.AuthenticationFailed || mconStatus == ConnectionStatus.InvalidUserNameOrPassword)
                                    {
                                        if (mapDet != null && mapDet.LocalPath.Equals(drivedetails.DisplayName, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            devicepath = mapDet.UserName;
                                            password = mapDet.Password;
                                        }
                                        else
                                        {
                                            devicepath = "admin";
                                        }
                                        mconStatus = IDComponent.Wifi.WifiManager.Instance.MountWifiDevice(mappingDrive, folder, devicepath, password);
                                    }
                                    switch (mconStatus)
                                    {
                                        case ConnectionStatus.AuthenticationFailed:
                                        case ConnectionStatus.InvalidUserNameOrPassword:
                                            isLoginwindoeRquired = true;
                                            IsErrormessage = true;
                                            break;
                                        case ConnectionStatus.Success:
                                        case ConnectionStatus.AlreadyConnected:
                                            // A successful mount with more than one share sets the
                                            // selection flag, so the user picks which share to
                                            // map.
                                            if (shares.Count > 1)
                                            {
                                                isSelectionWindoeRquired = true;
                                            }
                                            IsErrormessage = true;
                                            break;
                                    }
                                    if (IsErrormessage) break;
                                }
                                break;
                            }
                            else
                            {
                                isLoginwindoeRquired = true;
                                break;
                            }
                        }
                    case ConnectionStatus.AuthenticationFailed:
                    case ConnectionStatus.InvalidUserNameOrPassword:
                        {
                            isLoginwindoeRquired = true;
                            break;
                        }
                    case ConnectionStatus.IsRemoteStorageConnection:
                        {
                            BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_WIFI_NOT_A_STORAGE"), PopupType.Failure, WindowType.OK, false);
                            break;
                        }
                    case ConnectionStatus.FailedToAccess:
                        {
                            BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_WIFI_CANNOT_ACCESS"), PopupType.Failure, WindowType.OK, false);
                            break;
                        }
                    case ConnectionStatus.Failure:
                        {
                            BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_WIFI_CONNECT_ERROR"), PopupType.Failure, WindowType.OK, false);
                            break;
                        }
                }
                if (isLoginwindoeRquired || isSelectionWindoeRquired)
                {
                    WifiLoginWindow wndWLogin = new WifiLoginWindow(wifipath, isSelectionWindoeRquired, shares);
                    var loginVM = (WifiLoginWindowViewModel)wndWLogin.DataContext;
                    loginVM.UserName = devicepath;
                    loginVM.Password = password;
                    wndWLogin.ShowDialog();
                    if (wndWLogin._status)
                    {
                        mappingDrive = loginVM.MappedDrive;
                        remotepath = loginVM.RemotePath;
                        devicepath = loginVM.UserName;
                        password = loginVM.Password;
                    }
                    else
                    {
                        return null;
                    }
                }
                IDComponent.Utility.MapDetails mapDetails = new IDComponent.Utility.MapDetails();
                mapDetails.Autenticate = 1;
                mapDetails.LocalPath = mappingDrive[0].ToString() + ":";
                mapDetails.RemotePath = remotepath;
                mapDetails.UserName = devicepath;
                mapDetails.Password = password;
                objUtil.SaveMapDriveDetails(mapDetails);
                // The second record is keyed by the device DisplayName, the value compared against
                // GetWifiDetails above, and is always saved here.
                mapDetails.LocalPath = drivedetails.DisplayName;
                objUtil.SaveWifiDetails(mapDetails);
                return new DriveDetails(string.Format("{0} [{1}]", drivedetails.DisplayName, mappingDrive[0].ToString()), mappingDrive, DriveConnectionType.NASDevice);
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in WifiConnection.ConnectToWifi2 " + ex.Message.ToString());
            }
            return null;
        }

    }
}
