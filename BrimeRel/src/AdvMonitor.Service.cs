using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;

namespace BrimeRel
{
    /// <summary>
    /// The members of AdvMonitor that its other parts call and no part holds: the command-file
    /// reader, the VMware, Hyper-V, system and generic launches, BitLocker volume facts and the
    /// time estimates.
    /// </summary>
    internal partial class AdvMonitor
    {
        /// <summary>Mailboxes in the running Office 365 backup.</summary>
        private int totalMailBox = 0;

        /// <summary>The set of the image job that a client asked for, named in the job's result.</summary>
        private string sImageSetName;

        /// <summary>Set while an online image job runs: the job's result is kept here, not sent, for the upload that follows.</summary>
        private IDComponent.TCP.BackupRestoreResult onlineImageResult;

        /// <summary>Hands StartAdvBackup the pending command.</summary>
        private Func<string> getParameterDelegate
        {
            get { return ReadAdvanceCommand; }
        }

        /// <summary>
        /// The command the GUI left for the service: AdvanceCmdParameters when it was set in this
        /// process, otherwise the content of the command file. The file is taken (deleted) so the
        /// same command does not run again on the next poll.
        /// </summary>
        private string ReadAdvanceCommand()
        {
            string sCmd = AdvanceBackup.AdvanceBackupInterface.AdvanceCmdParameters;
            string sFile = IDComponent.Utility.Util.FixPath(strLocalPath + IBCOMMON + "\\" + ADMIN_ADV_FILE);
            try
            {
                if (File.Exists(sFile))
                {
                    if (string.IsNullOrEmpty(sCmd))
                        sCmd = File.ReadAllText(sFile, Encoding.Unicode);
                    File.Delete(sFile);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in AdvMonitor.ReadAdvanceCommand: " + ex.Message);
            }
            return sCmd ?? string.Empty;
        }

        /// <summary>True when the terminate file holds "3" (cancel requested).</summary>
        private bool IsTerminateRequested(string termfile)
        {
            string sStat = string.Empty;
            objUtil.ReadUTF8file(strLocalPath, termfile, ref sStat, -1);
            return sStat.Trim() == "3";
        }

        /// <summary>
        /// Backs up a set that no application branch handles: runs the background backup exe for
        /// the set and writes "1" (finished) or "3" (failed or cancelled) into the status file.
        /// </summary>
        private void LaunchAdvacnceProcess(string strSetNo, string strSetName, string strBackupType, string strAdmStatus)
        {
            bool bOk = false;
            try
            {
                string sExe = Path.Combine(APPPATH, IDComponent.AppResource.ResourceDictionary.Resources.GetResource("BackgroundExe"));
                objUtil.Write_Trace("AdvMonitor.LaunchAdvacnceProcess: " + sExe + " set " + strSetNo + " " + strSetName + " " + strBackupType);
                ProcessStartInfo psi = new ProcessStartInfo(sExe, "\"" + strSetNo + "\" \"" + strSetName + "\" \"" + strBackupType + "\"");
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                using (Process p = Process.Start(psi))
                {
                    p.WaitForExit();
                    bOk = p.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in AdvMonitor.LaunchAdvacnceProcess: " + ex.Message);
            }
            objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, bOk ? "1" : "3", Encoding.Unicode);
        }

        /// <summary>
        /// sCmdArgs: one entry per VM separated by "||", each entry's fields separated by '\b':
        /// host, user, password, port, VM name, vmx path, vmdk path, destination, datacentre, VM IP,
        /// login type. Returns true only when the terminate file asked to stop.
        /// </summary>
        public bool StartVMwareBackup(string sCmdArgs, string termfile, string strAdmStatus, string sSessionFile)
        {
            try
            {
                foreach (string sVm in sCmdArgs.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (IsTerminateRequested(termfile))
                        return true;
                    string[] f = sVm.Split('\b');
                    if (f.Length < 11)
                    {
                        objUtil.Write_Trace("AdvMonitor.StartVMwareBackup: malformed entry, " + f.Length + " fields");
                        return false;
                    }
                    DoVMwareBackup(f[0], f[1], f[2], f[3], f[4], f[5], f[6], f[7], f[8], f[9], f[10], sSessionFile, termfile);
                }
                return IsTerminateRequested(termfile);
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in AdvMonitor.StartVMwareBackup: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// sCmdArgs: the backup folder, then one VM per "||" entry as name '\b' id; each VM goes to
        /// its own folder "name_id" there, where the restore screen looks for it. Returns true
        /// only when the terminate file asked to stop.
        /// </summary>
        public bool StartHyperVBackup(string strSetNo, string sCmdArgs, string termfile, string strAdmStatus, string sSessionFile)
        {
            try
            {
                string[] arrEntries = sCmdArgs.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
                if (arrEntries.Length < 2)
                {
                    objUtil.Write_Trace("AdvMonitor.StartHyperVBackup: no VM in set " + strSetNo);
                    return false;
                }
                string sBackupFolder = arrEntries[0];
                List<string> lstVMs = arrEntries.Skip(1).Select(e => e.Split('\b')[0]).ToList();
                foreach (string sEntry in arrEntries.Skip(1))
                {
                    if (IsTerminateRequested(termfile))
                        return true;
                    string[] f = sEntry.Split('\b');
                    string sError = string.Empty;
                    new Hyperv.vmbackup().vm_backup(f[0], f.Length > 1 ? f[1] : string.Empty, HyperVFolder(sBackupFolder, f), ref sError, lstVMs);
                    objUtil.Write_Trace("Hyper-V backup of " + f[0] + (string.IsNullOrEmpty(sError) ? " completed." : " failed: " + sError));
                }
                return IsTerminateRequested(termfile);
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in AdvMonitor.StartHyperVBackup: " + ex.Message);
                return false;
            }
        }

        /// <summary>The backup folder of a VM (name '\b' id) under the set's folder.</summary>
        private static string HyperVFolder(string sBackupFolder, string[] vm)
        {
            return sBackupFolder.TrimEnd('\\', '/') + "\\" + IDComponent.Utility.Util.ConvertMachineNameForHyperVStatic(vm[0]) + "_" + (vm.Length > 1 ? vm[1] : string.Empty);
        }

        /// <summary>
        /// A Hyper-V set that a client asked to back up over TCP: its VMs (name '\b' id a line, as the
        /// Hyper-V tab saves them) go to the dispatcher as the "Hyper-V" command, into sDestination.
        /// Each VM's Hypervbackup.ini tells whether it went well.
        /// </summary>
        internal IDComponent.TCP.BackupRestoreResult RunHyperVJob(string sUser, IDComponent.Utility.GlobalType.StructParams sp)
        {
            List<string> lstVMs = null;
            objUtil.ReadBackupSetContent(sp.sBksetName, sUser, ref lstVMs);
            GetCommandInfoandLunch("0\n" + sp.sDestination + "||" + string.Join("||", lstVMs) + "\nsch_term.txt\nHyper-V\n" + sp.sSessionFile, ADMSTATUS);
            List<string> lstFailed = lstVMs.Select(v => v.Split('\b')).Where(f => new Hyperv.INIFile(IDComponent.Utility.Util.FixPath(HyperVFolder(sp.sDestination, f) + "\\Hypervbackup.ini"))
                .GetValue(f.Length > 1 ? f[1] : string.Empty, "status", string.Empty).ToLowerInvariant() != "success").Select(f => f[0]).ToList();
            return new IDComponent.TCP.BackupRestoreResult(lstVMs.Count == 0 || lstFailed.Count > 0, lstVMs.Count == 0 ? "No VM in set " + sp.sBksetName : lstFailed.Count > 0 ? "Hyper-V backup failed for: " + string.Join(", ", lstFailed) : string.Empty,
                sp.sSessionFile, "Backup", false, false, sUser, false) { BackupSetName = sp.sBksetName };
        }

        /// <summary>
        /// A VMware set that a client asked to back up over TCP: each line "ip|name|size|vmx path|backup
        /// path|user|password (EncryptPwd)|port", as the VMware tab saves it, goes to the dispatcher as the
        /// "VMware" command, into sDestination. Each VM's backup.ini ("ip name" folder) tells whether it went well.
        /// </summary>
        internal IDComponent.TCP.BackupRestoreResult RunVMwareJob(string sUser, IDComponent.Utility.GlobalType.StructParams sp)
        {
            List<string> lstLines = null;
            objUtil.ReadBackupSetContent(sp.sBksetName, sUser, ref lstLines);
            string sDest = sp.sDestination.TrimEnd('\\', '/') + "\\";
            List<string[]> lstVMs = lstLines.Select(l => l.Split('|')).Where(f => f.Length >= 8).ToList();
            string sArgs = string.Join("||", lstVMs.Select(f => string.Join("\b", f[0], f[5], IDComponent.Utility.Util.DecryptPwd(f[6]), f[7], f[1], f[3], string.Empty, sDest, string.Empty, f[0], "host")));
            GetCommandInfoandLunch("0\n" + sArgs + "\nsch_term.txt\nVMware\n" + sp.sSessionFile, ADMSTATUS);
            List<string> lstFailed = lstVMs.Where(f =>
            {
                string sStatus = string.Empty;
                objUtil.ReadUserProfile(sDest + f[0] + " " + f[1] + "\\", "backup.ini", f[1], "BackupStatus", ref sStatus);
                return sStatus.ToLowerInvariant() != "success";
            }).Select(f => f[1]).ToList();
            return new IDComponent.TCP.BackupRestoreResult(lstVMs.Count == 0 || lstFailed.Count > 0, lstVMs.Count == 0 ? "No VM with its host sign-in in set " + sp.sBksetName : lstFailed.Count > 0 ? "VMware backup failed for: " + string.Join(", ", lstFailed) : string.Empty,
                sp.sSessionFile, "Backup", false, false, sUser, false) { BackupSetName = sp.sBksetName };
        }

        /// <summary>
        /// An Exchange database set that a client asked to back up over TCP: its databases ("storage
        /// group\database" a line, as the Exchange tab saves them) go, listed in IBCOMMON\ExchBackupList.txt,
        /// to the dispatcher as the "Exchange Server" command, into sDestination. There the job leaves
        /// ExchBackupINI.ini (server, VSS_NOSPLIT, the databases), which the restore screen reads.
        /// </summary>
        internal IDComponent.TCP.BackupRestoreResult RunExchangeJob(string sUser, IDComponent.Utility.GlobalType.StructParams sp)
        {
            List<string> lstDbs = null;
            objUtil.ReadBackupSetContent(sp.sBksetName, sUser, ref lstDbs);
            string sList = IDComponent.Utility.Util.FixPath(strLocalPath + IBCOMMON + "\\ExchBackupList.txt");
            File.WriteAllLines(sList, lstDbs);
            GetCommandInfoandLunch(sList + "\n" + sp.sDestination + "\nsch_term.txt\nExchange Server\n" + sp.sSessionFile, ADMSTATUS);
            List<string> lstNames = lstDbs.Select(d => d.Split('\\', '/').Last()).ToList();
            List<string> lstFailed = lstNames.Where(d => !File.Exists(IDComponent.Utility.Util.FixPath(sp.sDestination.TrimEnd('\\', '/') + "\\" + d + ".edb"))).ToList();
            if (lstDbs.Count > 0 && lstFailed.Count == 0)
            {
                objUtil.WriteUserProfile(sp.sDestination, "ExchBackupINI.ini", "Microsoft Exchange Server", "SNAME", Environment.MachineName);
                objUtil.WriteUserProfile(sp.sDestination, "ExchBackupINI.ini", "EXCHDB_BACKUP", "VSS_NOSPLIT", "yes");
                objUtil.WriteUserProfile(sp.sDestination, "ExchBackupINI.ini", "BACKEDUP Databases", "DB", string.Join("#", lstNames));
            }
            return new IDComponent.TCP.BackupRestoreResult(lstDbs.Count == 0 || lstFailed.Count > 0, lstDbs.Count == 0 ? "No database in set " + sp.sBksetName : lstFailed.Count > 0 ? "Exchange backup failed for: " + string.Join(", ", lstFailed) : string.Empty,
                sp.sSessionFile, "Backup", false, false, sUser, false) { BackupSetName = sp.sBksetName };
        }

        /// <summary>The administrator and tenant id that the main app's Office 365 login page left in IBCOMMON (user.txt, tenant.txt).</summary>
        private void ReadOffice365Login(out string sAdmin, out string sTenant)
        {
            string sFolder = IDComponent.Utility.Util.FixPath(strLocalPath + IBCOMMON + "\\");
            sAdmin = File.Exists(sFolder + "user.txt") ? File.ReadAllText(sFolder + "user.txt").Trim() : string.Empty;
            sTenant = File.Exists(sFolder + "tenant.txt") ? File.ReadAllText(sFolder + "tenant.txt").Trim() : string.Empty;
        }

        /// <summary>The signed-in tenant's mailboxes (office365lib, as the administrator with the tenant id); none when the sign-in fails.</summary>
        private List<string> ListOffice365MailBoxes()
        {
            string sAdmin, sTenant, sError = string.Empty;
            ReadOffice365Login(out sAdmin, out sTenant);
            List<string> lstMailBoxes = string.IsNullOrEmpty(sAdmin) ? new List<string>() : new office365lib.office365bkp().ListMailboxSMTP(sAdmin, sAdmin, sTenant, ref sError);
            if (lstMailBoxes.Count == 0)
                objUtil.Write_Trace("AdvMonitor.ListOffice365MailBoxes: no mailbox for " + sAdmin + ": " + sError);
            return lstMailBoxes;
        }

        /// <summary>
        /// An Office 365 set that a client asked to back up over TCP: its mailboxes (one a line, as the backup
        /// tab saves them) go to the dispatcher as the "Office 365" command, signed in as the login page's
        /// administrator with "tenant=&lt;id&gt;", into sDestination. Each mailbox's backup.ini tells whether it went well.
        /// </summary>
        internal IDComponent.TCP.BackupRestoreResult RunOffice365Job(string sUser, IDComponent.Utility.GlobalType.StructParams sp)
        {
            string sAdmin, sTenant;
            ReadOffice365Login(out sAdmin, out sTenant);
            List<string> lstMailBoxes = null;
            objUtil.ReadBackupSetContent(sp.sBksetName, sUser, ref lstMailBoxes);
            string sArgs = string.Join("\b", "0", sAdmin, "tenant=" + sTenant, sp.sDestination, string.Empty, sp.sBksetName, string.Empty) + "||" + string.Join("\b", lstMailBoxes);
            GetCommandInfoandLunch("0\n" + sArgs + "\nsch_term.txt\nOffice 365\n" + sp.sSessionFile, ADMSTATUS);
            List<string> lstFailed = lstMailBoxes.Where(m =>
            {
                string sSuccess = string.Empty;
                string[] parts = m.Split('@');
                objUtil.ReadUserProfile(sp.sDestination.TrimEnd('\\', '/') + "\\" + parts.Last() + "\\" + parts[0] + "\\", "backup.ini", "Backup", "Success", ref sSuccess);
                return sSuccess != "true";
            }).ToList();
            return new IDComponent.TCP.BackupRestoreResult(lstMailBoxes.Count == 0 || lstFailed.Count > 0, lstMailBoxes.Count == 0 ? "No mailbox in set " + sp.sBksetName : lstFailed.Count > 0 ? "Office 365 backup failed for: " + string.Join(", ", lstFailed) : string.Empty,
                sp.sSessionFile, "Backup", false, false, sUser, false) { BackupSetName = sp.sBksetName };
        }

        /// <summary>
        /// System (machine) backup: an image of the operating system volume into the destination
        /// given in sCmdArgs, through StartDiskImageBackup.
        /// </summary>
        public bool StartSystemBackup(string sCmdArgs, string termfile, string strAdmStatus, string sSessionFile)
        {
            BriveDor.DiskImageBackup.DiskBackup objDisk = new BriveDor.DiskImageBackup.DiskBackup();
            string sOSDrive = objDisk.GetOSDrive();
            string sDestination = sCmdArgs.Split('\b')[0];
            string sVolume = sDestination + (char)8 + sOSDrive + (char)8 + objDisk.GetDiskIndex(sOSDrive);
            return StartDiskImageBackup(sVolume, termfile, strAdmStatus, sSessionFile);
        }

        /// <summary>
        /// An image job that a client asked for over TCP: the disk image, entire machine and system
        /// state screens send StartBackupSet / START_RESTORE naming a set of that type. A backup goes
        /// to the advanced-backup dispatcher as its command file would: the set's volumes (disk image)
        /// or the system volume (entire machine, system state) to sDestination; the dispatcher writes
        /// the disk image status file and the job sends its own result, so null is returned; an online
        /// job (bOnline) gives its result back instead, for the caller's upload to follow. A
        /// restore writes the image sSourcePath back onto the volume sDestination.
        /// </summary>
        internal IDComponent.TCP.BackupRestoreResult RunImageJob(string sUser, IDComponent.Utility.GlobalType.StructParams sp, IDComponent.Utility.BackupSetType setType, bool bRestore, bool bOnline)
        {
            if (bRestore)
            {
                bool bOk = DoDiskImageRestore(sp.sSourcePath ?? string.Empty, sp.sDestination ?? string.Empty);
                return new IDComponent.TCP.BackupRestoreResult(!bOk, bOk ? string.Empty : "Disk image restore of " + sp.sSourcePath + " to " + sp.sDestination + " failed.", sp.sSessionFile, "Restore", false, false, sUser, false) { BackupSetName = sp.sBksetName };
            }
            string sArgs = sp.sDestination ?? string.Empty, sTag = "MachineBackup";
            if (setType == IDComponent.Utility.BackupSetType.DiskImage)
            {
                // Each volume: destination, volume and volume id (its name, as in the drive list).
                // "C:\" goes as "C:": the image program's command line ends with the volume, and a
                // closing backslash would escape what follows it.
                List<string> lstVolumes = null;
                objUtil.ReadBackupSetContent(sp.sBksetName, sUser, ref lstVolumes);
                sArgs = string.Join("||", lstVolumes.Select(v => v.Length > 1 ? v.TrimEnd('\\') : v).Select(v => sp.sDestination + (char)8 + v + (char)8 + v));
                sTag = "DiskImage";
            }
            sImageSetName = sp.sBksetName;
            onlineImageResult = bOnline ? new IDComponent.TCP.BackupRestoreResult(true, "The image job of set " + sp.sBksetName + " did not run.", sp.sSessionFile, "Backup", false, false, sUser, false) { BackupSetName = sp.sBksetName } : null;
            GetCommandInfoandLunch("0\n" + sArgs + "\nsch_term_diskimg.txt\n" + sTag + "\n" + sp.sSessionFile, ADMSTATUS_DISKIMG);
            return onlineImageResult;
        }

        /// <summary>
        /// A SQL set that a client asked to back up over TCP: its saved settings and databases go to the
        /// dispatcher as the "SQL Server" command; the job leaves each database's result in its Sqldb.ini
        /// (LocalPath\instance\database\), from which the result is given back. An online set (no LocalPath)
        /// dumps into sDestination, the folder that the caller uploads.
        /// </summary>
        internal IDComponent.TCP.BackupRestoreResult RunSQLJob(string sUser, IDComponent.Utility.GlobalType.StructParams sp)
        {
            System.Collections.Hashtable set = objUtil.GetSQLBackupsetContent(sUser, sp.sBksetName);
            if (set.Count == 0)
                return new IDComponent.TCP.BackupRestoreResult(true, "SQL set not saved: " + sp.sBksetName, sp.sSessionFile, "Backup", false, false, sUser, false) { BackupSetName = sp.sBksetName };
            string sServer = set["Server"] as string ?? string.Empty;
            string sLocal = string.IsNullOrEmpty(set["LocalPath"] as string) ? sp.sDestination : (string)set["LocalPath"];
            string sArgs = string.Join("\b", sServer, set["Username"], set["Password"], sLocal, set["BackupType"], string.Empty,
                "SelectAll=" + set["SelectAll"], sp.sBksetName, sUser) + "||" + string.Join("\b", (List<string>)set["Databases"]);
            GetCommandInfoandLunch("0\n" + sArgs + "\nsch_term.txt\nSQL Server\n" + sp.sSessionFile, ADMSTATUS);
            // the job adds every database to the set when all are selected
            set = objUtil.GetSQLBackupsetContent(sUser, sp.sBksetName);
            List<string> lstFailed = ((List<string>)set["Databases"]).Where(db =>
            {
                string sStatus = string.Empty;
                objUtil.ReadUserProfile(sLocal.TrimEnd('\\') + "\\" + sServer.Replace("\\", " ").Replace("/", " ") + "\\" + db + "\\", "Sqldb.ini", "Backup", "BackupStatus", ref sStatus);
                return sStatus != "Success";
            }).ToList();
            return new IDComponent.TCP.BackupRestoreResult(lstFailed.Count > 0, lstFailed.Count > 0 ? "SQL backup failed for: " + string.Join(", ", lstFailed) : string.Empty, sp.sSessionFile, "Backup", false, false, sUser, false) { BackupSetName = sp.sBksetName };
        }

        /// <summary>
        /// Writes a disk image back onto a volume through the image program; false when the volume
        /// is not there or the program fails (its reason goes to the trace).
        /// </summary>
        public bool DoDiskImageRestore(string sImageFile, string sTargetDrive)
        {
            try
            {
                if (!new DriveInfo(sTargetDrive).IsReady)
                {
                    objUtil.Write_Trace("Disk image restore: volume " + sTargetDrive + " is not ready.");
                    return false;
                }
                string sCmd = new BriveDor.DiskImageBackup.DiskBackup().PrepareDriveRestoreCommand(sImageFile, sTargetDrive);
                objUtil.Write_Trace("Disk Image Restore Cmdline : " + sCmd);
                ProcessStartInfo psi = new ProcessStartInfo(IDComponent.Utility.Util.FixPath(objUtil.EXEPATH + "\\" + IBID_DISKIMAGEBACKUPEXE), sCmd) { UseShellExecute = false, CreateNoWindow = true, RedirectStandardError = true };
                using (Process p = Process.Start(psi))
                {
                    string sError = p.StandardError.ReadToEnd();
                    p.WaitForExit();
                    objUtil.Write_Trace("Disk image restore of " + sImageFile + " to " + sTargetDrive + (p.ExitCode == 0 ? " completed." : " failed: " + sError));
                    return p.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in AdvMonitor.DoDiskImageRestore: " + ex.Message);
                return false;
            }
        }

        /// <summary>True when the volume is BitLocker-locked.</summary>
        public bool IsDriveBitLockerEnabled(string strDriveLetter)
        {
            string sRoot = strDriveLetter.TrimEnd('\\') + "\\";
            return getBitLockedDrives().Any(d => string.Equals(d, sRoot, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Capacity in bytes of a locked volume, from Win32_Volume; 0 when it cannot be read.</summary>
        public long GetLockedVolumeTotalSize(string strDriveLetter)
        {
            try
            {
                string sLetter = strDriveLetter.TrimEnd('\\');
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Capacity FROM Win32_Volume WHERE DriveLetter = '" + sLetter + "'"))
                {
                    foreach (ManagementObject vol in searcher.Get())
                        return Convert.ToInt64(vol["Capacity"]);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in AdvMonitor.GetLockedVolumeTotalSize: " + ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Seconds left, from sizes done so far: elapsed × (total − completed) / completed. Nothing
        /// completed yet, or a size that is not a number, gives 0.
        /// </summary>
        private decimal CalculateEstimatedTime(string strTotalSize, string strCompletedSize, TimeSpan elapsedTime)
        {
            decimal dTotal, dCompleted;
            if (!decimal.TryParse(strTotalSize, out dTotal) || !decimal.TryParse(strCompletedSize, out dCompleted) || dCompleted <= 0 || dTotal <= dCompleted)
                return 0;
            return Math.Round((decimal)elapsedTime.TotalSeconds * (dTotal - dCompleted) / dCompleted);
        }

        /// <summary>Seconds left from a percentage done: elapsed × (100 − p) / p; 0 before any progress.</summary>
        private decimal CalculateEstimatedTimeVMwareBkp(int nPercent, TimeSpan elapsedTime)
        {
            return CalculateEstimatedTime("100", nPercent.ToString(), elapsedTime);
        }

        partial class Native
        {
            public enum EIOControlCode : uint
            {
                IoCtlDiskGetDriveLayoutEx = IOCTL_DISK_GET_DRIVE_LAYOUT_EX
            }
        }
    }
}
