/*
 * Asks the backup engine for the account's device list and turns its output into combo-box items.
 * GetDeviceList fills a GlobalOperation with the user's credentials and with per-call argument,
 * output and error file names, then runs it through ExecuteThread. It then reads the engine's
 * output file line by line and keeps only self-closing lines that carry a server root, a device id
 * and a nick name. The list type given to the constructor only labels trace messages.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BriveDor.ViewModels.Utility;
using Client.ClientEVSOperations;
using Client.Utility;
using IDComponent.Utility;

namespace BriveDor.ViewModels.EVSOperations
{
    /// <summary>
    /// The account's computers (backup locations) as the engine's "getdevicelist" reports them,
    /// for the listing named at construction.
    /// </summary>
    internal class RestorePCDetails
    {
        private readonly AuthListType listType;
        private readonly Util objUtil;

        public RestorePCDetails(AuthListType listType)
        {
            this.listType = listType;
            // Util is bound to the current profile name with special characters stripped.
            objUtil = new Util(CurrentUserData.AppPath, CurrentUserData.ExePath, Util.StripSpecialChars(Util.GetCurrentProfilename()));
        }

        /// <summary>
        /// Devices sorted by nick name; empty for accounts not on the dedup server (they have no
        /// device list), null when the engine call fails.
        /// </summary>
        public async Task<ObservableCollection<ComboBoxItemDeviceID>> GetDeviceList()
        {
            ObservableCollection<ComboBoxItemDeviceID> devices = new ObservableCollection<ComboBoxItemDeviceID>();
            // Accounts not on the dedup server get an empty list without running the engine, which
            // callers can tell apart from a failure, returned as null.
            if (!UtilDedup.Instance.IsDedupServer)
                return devices;
            try
            {
                GlobalOperation GlobalOp = new GlobalOperation();
                ExecuteThread executeThread = new ExecuteThread();
                GlobalOp.sUsername = CurrentUserData.Username;
                GlobalOp.sPassword = CurrentUserData.Password;
                GlobalOp.sPvtKey = CurrentUserData.PrivateKey;
                GlobalOp.OpType = "getdevicelist";
                // One GUID names the args, output and error files, so separate calls don't share
                // them. The name VerifyAndReassignFileName returns through file is the one stored.
                string guid = Guid.NewGuid().ToString();
                string file;
                objUtil.VerifyAndReassignFileName(GlobalOp.sAppPath, "DeviceList_Args_" + guid, ".txt", out file);
                GlobalOp.sArgsFile = file;
                objUtil.VerifyAndReassignFileName(GlobalOp.sAppPath, "Outfile_DeviceList_" + guid, ".txt", out file);
                GlobalOp.sOutputLog = file;
                objUtil.VerifyAndReassignFileName(GlobalOp.sAppPath, "ErrorFile_Devicelist_" + guid, ".txt", out file);
                GlobalOp.sErrorLog = file;
                // The terminate file is named per user, not per call.
                objUtil.VerifyAndReassignFileName(GlobalOp.sAppPath, "devicelist_term_" + Util.CurrentUser(GlobalOp.sAppPath), ".txt", out file);
                GlobalOp.sTerminateFile = file;
                GlobalOp.nTotRetryCount = 4;
                GlobalOp.pWinProcess = System.Diagnostics.Process.GetCurrentProcess();
                GlobalOp.sLocalTemp = Util.CurrentUser(GlobalOp.sAppPath) + "\\IDTEMP";

                TaskResults result = await executeThread.ThreadInterfaceAsync(GlobalOp, new GlobalType.SearchMethods(), new GlobalType.RenameDetail(), false);
                // A call that did not run, or that reported any error text, is traced with the
                // list type and yields null.
                if (!result.isExecuted || !string.IsNullOrEmpty(result.errors))
                {
                    objUtil.Write_UITrace("[DeviceList] " + listType + " device list failed: " + result.errors);
                    return null;
                }
                string contents = string.Empty;
                // The output is read from the local temp folder under the app path, using the file
                // name the runner left in sOutData. An unreadable file also yields null.
                if (!objUtil.ReadUTF8file(GlobalOp.sAppPath + GlobalOp.sLocalTemp + "\\", executeThread.sOutData, ref contents, 0))
                    return null;
                // Both CR and LF split lines and empty pieces are skipped, so CRLF output produces
                // no blank entries.
                foreach (string line in contents.Split(new[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Only lines shaped like a self-closing tag are parsed; any other text is
                    // skipped.
                    if (!line.StartsWith("<") || !line.EndsWith("/>"))
                        continue;
                    string serverRoot = Util.GetAttributeValue("server_root=\"", line);
                    string deviceId = Util.GetAttributeValue("device_id=\"", line);
                    string nickName = Util.GetAttributeValue("nick_name=\"", line);
                    // A device missing any of the three key attributes is left out of the list.
                    if (string.IsNullOrEmpty(serverRoot) || string.IsNullOrEmpty(deviceId) || string.IsNullOrEmpty(nickName))
                        continue;
                    // The other attributes may be empty, and IsDesktopBucket is true only when
                    // bucket_type is exactly D.
                    devices.Add(new ComboBoxItemDeviceID
                    {
                        ServerRoot = serverRoot,
                        DeviceID = "5c0b" + deviceId + "4b5z",
                        NickName = nickName,
                        OperatingSystem = Util.GetAttributeValue("os=\"", line),
                        BucketCreationTime = Util.GetAttributeValue("bucket_ctime=\"", line),
                        IpAddress = Util.GetAttributeValue("ip=\"", line),
                        Location = Util.GetAttributeValue("loc=\"", line),
                        UID = Util.GetAttributeValue("uid=\"", line),
                        IsDesktopBucket = Util.GetAttributeValue("bucket_type=\"", line) == "D"
                    });
                }
                // Devices are sorted by nick name with the default string comparison; equal names
                // keep the engine's order because OrderBy is stable.
                return new ObservableCollection<ComboBoxItemDeviceID>(devices.OrderBy(x => x.NickName));
            }
            catch (Exception ex)
            {
                // Any exception, including one from the engine call, is traced and gives null like
                // the other failures.
                objUtil.Write_UITrace("Error in RestorePCDetails.GetDeviceList: " + ex.Message);
                return null;
            }
        }
    }
}
