/*
 * Runs advance (application) backups on request and reports Exchange brick-level backup progress.
 * StartMonitorAdv starts a thread that checks every 10 seconds for the admin trigger file under
 * the common folder. When the file is there, it pulls newline-separated parameters from
 * getParameterDelegate and hands them to GetCommandInfoandLunch. That method picks a backup
 * starter by the fourth line, and for the dedicated starters writes "3" on success or "1" on
 * failure into the admin status file. CalculateExchBrickBackupProgress reads a pipe-separated
 * progress file, adds elapsed and remaining time, sends one XML item to the UI over TCP and saves
 * it to a file. The nested structs mirror Win32 disk and partition layouts for marshaling.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Management;
using IDComponent.TCP;

using System.Diagnostics;

namespace BrimeRel
{
    partial class AdvMonitor
    {
        /// <summary>
        /// Call this function to calculate Exchange brick level backup progress and send info to UI
        /// </summary>
        /// <param name="appUserName"></param>
        /// <param name="swStopWatch"></param>
        /// <param name="progressType"></param>
        private void CalculateExchBrickBackupProgress(string appUserName, Stopwatch swStopWatch, IDComponent.TCP.ProgressType progressType)
        {
            // The method returns early and sends nothing when the progress file is missing,
            // unreadable, empty or has fewer than six fields. Any exception while parsing,
            // formatting or sending is only traced.
            string strEBKCLProgressData = string.Empty;
            TimeSpan elapsedTime = TimeSpan.Zero, timeleft = TimeSpan.Zero;
            decimal TimeRemaining = 0;
            string strExchBrickProgress = string.Empty;
            int iFileTransferred = 0, iFilesRemaining = 0;
            long iCompletedSize = 0, iTotalSize = 0;
            int iperc = 0;
            string sMachineName = string.Empty;
            OpType optype = OpType.NEWPROGRESSMSG;

            //read the progress stored in ExchBrickBackupProgress.txt
            try
            {
                if (File.Exists(strLocalPath + IBCOMMON + "\\ExchBrickBackupProgress.txt"))
                
                {
                    // Write sharing is not granted, so the open throws while another process holds
                    // the file open for writing. That exception is only traced, and the method
                    // then returns at the empty check below.
                    using (FileStream objBkpinfo = new FileStream(strLocalPath + IBCOMMON + "\\ExchBrickBackupProgress.txt", FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (StreamReader brickbkpinforeader = new StreamReader(objBkpinfo))
                        {
                            // Trim removes surrounding whitespace and line breaks, so a trailing
                            // newline does not stay attached to the last numeric field.
                            strEBKCLProgressData = brickbkpinforeader.ReadToEnd().Trim();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                objUtil.Write_Trace(objUtil.FormatExceptionData(e));
                
            }
            // A missing file and a read failure both leave the string empty and end here.
            if (string.IsNullOrEmpty(strEBKCLProgressData))
            {
                objUtil.Write_Trace("AdvMonitor.CalculateExchBrickBackupProgress sProgressData is empty.");
                return;
            }

            //splitting progresss and identifying progress info
            try
            {
                // Field 0 is not used. Field 1 is the percentage, 2 the total size, 3 the
                // completed size, 4 the files done and 5 the files left. For example
                // "x|45|1000|450|9|11" gives 45 percent, 450 of 1000, 9 files done and 11
                // remaining. Fields after the sixth are ignored.
                string[] arrCmdArgs = strEBKCLProgressData.Split(new char[] { '|' });
                if (arrCmdArgs.Length < 6)
                {                                                            
                    objUtil.Write_Trace("AdvMonitor.CalculateExchBrickBackupProgress arrCmdArgs.Length: " + Convert.ToString(arrCmdArgs.Length));
                    return;
                }
                // Convert throws FormatException on non-numeric text and OverflowException on
                // values beyond Int32 or Int64. Either lands in the catch at the end, so nothing
                // is sent for that read.
                iperc = Convert.ToInt32(arrCmdArgs[1]);
                iTotalSize = Convert.ToInt64(arrCmdArgs[2]);
                iCompletedSize = Convert.ToInt64(arrCmdArgs[3]);
                iFileTransferred = Convert.ToInt32(arrCmdArgs[4]);
                iFilesRemaining = Convert.ToInt32(arrCmdArgs[5]);

                //calculating elapsed time and time remaining
                elapsedTime = swStopWatch.Elapsed;
                // Only the Hours, Minutes and Seconds components are printed, each padded to two
                // digits, so 3725 elapsed seconds shows as 01:02:05.
                string timeelapsed = String.Format("{0:00}:{1:00}:{2:00}", elapsedTime.Hours, elapsedTime.Minutes, elapsedTime.Seconds);
                // The raw total and completed size strings go to CalculateEstimatedTime together
                // with the stopwatch time. Its decimal result is treated as a number of seconds.
                TimeRemaining = CalculateEstimatedTime(arrCmdArgs[2], arrCmdArgs[3], elapsedTime);
                // A value too large for TimeSpan.FromSeconds throws here and is traced by the
                // catch below.
                timeleft = TimeSpan.FromSeconds(Convert.ToDouble(TimeRemaining));
                // The item carries the fixed description, the percentage, both times, the file
                // counts, the completed size as cumsize and the total size as totrfsize. The
                // message sent next prefixes it with the numeric progressType and "::".
                string timeleftformat = String.Format("{0:00}:{1:00}:{2:00}", timeleft.Hours, timeleft.Minutes, timeleft.Seconds);

                //Constructing brick level progress data
                strExchBrickProgress = string.Format("<item desc=\"{0}\" totpers=\"{1}\" telapse=\"{2}\" tleft=\"{3}\"  isincremental=\"{4}\" completedfiles=\"{5}\" remainingfiles=\"{6}\" cumsize=\"{7}\" totrfsize=\"{8}\"/>",
                    "BrickLevelBkpProgress", iperc, timeelapsed, timeleftformat, sMachineName.ToLower().Contains("incremental") ? true : false, Convert.ToString(iFileTransferred), Convert.ToString(iFilesRemaining), Convert.ToString(iCompletedSize), Convert.ToString(iTotalSize));

                //sending progress info to UI
                IDComponent.TCPIP.Instance.SendMessage(new ProgressResponse("", ((int)progressType) + "::" + strExchBrickProgress, optype, appUserName, string.Empty));
                // The same XML overwrites this UI progress file each time, so the file holds only
                // the latest report.
                System.IO.File.WriteAllText(strLocalPath + IBCOMMON +  "\\exchbrickbkpprogress_ui.txt", strExchBrickProgress);

                objUtil.Write_Trace("BrickLevelBkpProgress: " + strExchBrickProgress + "\nTotalSize=" + Convert.ToString(iTotalSize) + " CompletedSize=" + Convert.ToString(iCompletedSize) + " TimeElaped=" + elapsedTime.TotalSeconds.ToString() + "Time Left = " + TimeRemaining.ToString());
            }
            catch (Exception e)
            {
                // A failure while parsing, formatting, sending or writing ends here. That one
                // report is dropped, and the caller sees no exception.
                objUtil.Write_Trace("Error in AdvMonitor.CalculateExchBrickBackupProgress: " + e.ToString());                
            }  
        }

        /// <summary>
        /// method to fetch parameters from UI and execute the same
        /// </summary>
        /// <param name="cmdParams"></param>
        /// <param name="strAdmStatus"></param>
        private void GetCommandInfoandLunch(string cmdParams, string strAdmStatus)
        {
            // cmdParams holds one value per line: set number, set name, optional backup type,
            // optional application kind, and an optional fifth value passed to most starters.
            string strSetNo = string.Empty,
                strSetName = string.Empty,
                strAppSetname = cmdParams,
                strAppData = string.Empty,
                strBackupType = string.Empty;            

            string sExchVersion = string.Empty;
            try
            {
                // Splitting on "\n" alone leaves "\r" at the ends of CRLF lines, which the TrimEnd
                // calls remove. RemoveEmptyEntries drops blank lines, so with an empty backup-type
                // line the application kind moves up to the third position and is taken as the
                // backup type.
                string[] sRegex = strAppSetname.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);

                // With fewer than two entries nothing is launched and no status is written; only
                // the closing 100 ms sleep runs.
                if (sRegex.Length >= 2)
                {
                    //Reading parameters from backup_set.ini file
                    strSetNo = sRegex[0].TrimEnd(new char[] {'\r', '\n'});
                    strSetName = sRegex[1].TrimEnd(new char[] {'\r', '\n'});
                    // With exactly two lines there is no backup type, which stays empty.
                    if (sRegex.Length >= 3)
                    {
                        strBackupType = sRegex[2].TrimEnd(new char[] {'\r', '\n'});
                    }

                    // With two or three entries no application kind is present and the generic
                    // LaunchAdvacnceProcess path at the end runs. A fourth line matching none of
                    // the names below starts nothing and writes no status.
                    if (sRegex.Length >= 4)
                    {
                        //Reading and executing application specific parameter(Exchange Server)
                        if (sRegex[3].TrimEnd(new char[] { '\r', '\n' }) == "Exchange Server")
                        {
                            // ExchVersion is read from the shared profile INI in the common
                            // folder.
                            objUtil.ReadUserProfile(strLocalPath + IBCOMMON + "\\", IBWININI, ELMERAIDRIVE, "ExchVersion", ref sExchVersion);

                            // Only versions 2010 and 2013 use StartExchangeBackup. Any other
                            // value, including an empty or absent key, falls back to
                            // LaunchAdvacnceProcess, which writes no status here.
                            if (sExchVersion == "2010" || sExchVersion == "2013")
                            {
                                string sBrickBkpPer = String.Empty;
                                if (sRegex.Length >= 5)
                                {
                                    sBrickBkpPer = sRegex[4];

                                }
                                // The status file gets "3" when the starter returns true and "1"
                                // otherwise, written as Unicode. Every dedicated starter below
                                // repeats the same pattern.
                                if (StartExchangeBackup(strSetNo, strSetName, strBackupType, strAdmStatus))
                                {
                                    objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "3", System.Text.Encoding.Unicode, false);
                                }
                                else
                                {
                                    objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "1", System.Text.Encoding.Unicode, false);
                                }
                            }
                            else
                            {
                                LaunchAdvacnceProcess(strSetNo, strSetName, strBackupType, strAdmStatus);
                            }

                        }
                        //Reading and executing application specific parameter(SQL Server)
                        else if (sRegex[3].TrimEnd(new char[] { '\r', '\n' }) == "SQL Server")
                        {
                            // The SQL, VMware, disk image, machine and Office 365 starters take
                            // the set name but not the set number.
                            string sBrickBkpPer = String.Empty;
                            if (sRegex.Length >= 5)
                            {
                                sBrickBkpPer = sRegex[4];

                            }
                            if (StartSQLBackup(strSetName, strBackupType, strAdmStatus, sBrickBkpPer))
                            {

                                objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "3", System.Text.Encoding.Unicode, false);
                            }
                            else
                            {
                                objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "1", System.Text.Encoding.Unicode, false);
                            }
                        }
                        //Reading and executing application specific parameter(VMware)
                        else if (sRegex[3].TrimEnd(new char[] { '\r', '\n' }) == "VMware")
                        {
                            string sBrickBkpPer = String.Empty;
                            if (sRegex.Length >= 5)
                            {
                                sBrickBkpPer = sRegex[4];

                            }
                            if (StartVMwareBackup(strSetName, strBackupType, strAdmStatus, sBrickBkpPer))
                            {
                                objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "3", System.Text.Encoding.Unicode, false);
                            }
                            else
                            {
                                objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "1", System.Text.Encoding.Unicode, false);
                            }
                        }

                        //Reading and executing application specific parameter(Hyper-V)
                        else if (sRegex[3].TrimEnd(new char[] { '\r', '\n' }) == "Hyper-V")
                        {
                            string sBrickBkpPer = String.Empty;
                            if (sRegex.Length >= 5)
                            {
                                sBrickBkpPer = sRegex[4];

                            }

                            // For Hyper-V the first line may hold the set number and the set name
                            // joined by a backspace character. For example "12\bDaily" gives "12"
                            // and "Daily", which replace the values read from the first two lines.
                            string[] strLogName = sRegex[0].TrimEnd(new char[] { '\r', '\n' }).Split(new char[] { '\b' }, StringSplitOptions.RemoveEmptyEntries);
                            // A first line without the separator splits into one piece, so the
                            // values read earlier are kept.
                            if (strLogName.Length > 1)
                            {
                                strSetNo = strLogName[0];
                                strSetName = strLogName[1];
                            }
                            if (StartHyperVBackup(strSetNo, strSetName, strBackupType, strAdmStatus, sBrickBkpPer))
                            {
                                objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "3", System.Text.Encoding.Unicode, false);
                            }
                            else
                            {
                                objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "1", System.Text.Encoding.Unicode, false);
                            }
                        }

                        else if (sRegex[3].TrimEnd(new char[] { '\r', '\n' }) == "DiskImage")
                        {
                            string sBrickBkpPer = String.Empty;
                            if (sRegex.Length >= 5)
                            {
                                sBrickBkpPer = sRegex[4];
                            }
                            if (StartDiskImageBackup(strSetName, strBackupType, strAdmStatus, sBrickBkpPer))
                            {
                                objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "3", System.Text.Encoding.Unicode, false);
                            }
                            else
                            {
                                objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "1", System.Text.Encoding.Unicode, false);
                            }
                        }

                        //Reading and executing application specific parameter(MachineBackup)
                        else if (sRegex[3].TrimEnd(new char[] { '\r', '\n' }) == "MachineBackup")
                        {
                            string sBrickBkpPer = String.Empty;
                            if (sRegex.Length >= 5)
                            {
                                sBrickBkpPer = sRegex[4];

                            }
                            if (StartSystemBackup(strSetName, strBackupType, strAdmStatus, sBrickBkpPer))
                            {
                                objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "3", System.Text.Encoding.Unicode, false);
                            }
                            else
                            {
                                objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "1", System.Text.Encoding.Unicode, false);
                            }
                        }

                        //Reading and executing application specific parameter(Microsoft Office 365)
                        else if (sRegex[3].TrimEnd(new char[] { '\r', '\n' }) == "Office 365")
                        {
                            // The Office 365 branch pauses 100 ms before reading its extra value
                            // and starting the backup.
                            System.Threading.Thread.Sleep(100);
                            {
                                string sBrickBkpPer = String.Empty;
                                if (sRegex.Length >= 5)
                                {
                                    sBrickBkpPer = sRegex[4];
                                }
                                if (StartOffice365Backup(strSetName, strBackupType, strAdmStatus, sBrickBkpPer))
                                {
                                    objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "3", System.Text.Encoding.Unicode, false);
                                }
                                else
                                {
                                    objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "1", System.Text.Encoding.Unicode, false);
                                }
                            }
                        }
                    }
                    else
                    {
                        // This path runs with two or three entries, so the backup type may be
                        // empty here.
                        LaunchAdvacnceProcess(strSetNo, strSetName, strBackupType, strAdmStatus);
                    }
                }
                // This pause runs after every call, including those that launched nothing.
                System.Threading.Thread.Sleep(100);
            }
            catch (Exception e)
            {
                // write the log info to "output.log" file
                objUtil.Write_Trace("ERROR GetCommandInfo:" + e.ToString());
            }
        }        

        /// <summary>
        /// Each call starts another polling thread and returns at once.
        /// </summary>
        public void StartMonitorAdv()
        {
            try
            {
                // The try here covers only creating and starting the thread. An exception thrown
                // later inside LaunchAdvThread is not caught by it.
                Thread tvss = new Thread(() => LaunchAdvThread());
                tvss.Start();
            }
            catch (Exception e)
            {
                objUtil.Write_Trace("ERROR StartVSS:" + e.ToString());
            }
        }

        /// <summary>
        ///  To invoke advance backup operation.
        /// </summary>
        private void StartAdvBackup()
        {
            try
            {
                // The presence of the admin trigger file is the only condition checked. The
                // parameters come from the delegate, not from the file's contents.
                if (IDComponent.Utility.Util.FileExists_Long(strLocalPath + IBCOMMON + "\\" + ADMIN_ADV_FILE))
                {
                    // If getParameterDelegate is null, Invoke throws. The error is only traced, so
                    // every poll fails the same way until the delegate is set.
                    string cmdParams = getParameterDelegate.Invoke();
                    // GetCommandInfoandLunch catches its own errors, so the clearing of
                    // AdvanceCmdParameters on the next line still runs after a failed dispatch. A
                    // throw from the delegate skips that clearing.
                    GetCommandInfoandLunch(cmdParams, ADMSTATUS);
                AdvanceBackup.AdvanceBackupInterface.AdvanceCmdParameters = string.Empty;
                }
            }
            catch (Exception e)
            {
                objUtil.Write_Trace("ERROR StartAdvBackup:" + e.ToString());
            }
        }

        /// <summary>
        ///  Method to invoke advance backup operation.
        /// </summary>
        private void LaunchAdvThread()
        {
            // The loop never exits. Each pass sleeps 10 seconds first, so the first check comes 10
            // seconds after start. Dispatch runs on this same thread, so a slow backup start
            // delays the next poll by its whole duration.
            while (true)
            { 
                Thread.Sleep(10000);
                StartAdvBackup();
            }
        }

        /// <summary>
        /// Holds disk attributes as text; no conversion or validation is done on them.
        /// </summary>
        public class DiskInfo
        {
            public string size { get; set; }
            public string physicalSectorSize { get; set; }
            public string bootFromdisk { get; set; }
            public string index { get; set; }
        }

        #region DiskInformation   

        /// <summary>
        /// The marshaler reserves room inline for exactly 10 DISK_EXTENT entries after the count.
        /// NumberOfExtents tells how many of them are filled.
        /// </summary>
        public struct VOLUME_DISK_EXTENTS
        {

            public UInt32 NumberOfExtents;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public BrimeRel.AdvMonitor.DISK_EXTENT[] Extents;
        }

        /// <summary>
        /// With default sequential layout, padding follows DiskNumber so StartingOffset lands at
        /// offset 8, giving the 24-byte native extent.
        /// </summary>
        public struct DISK_EXTENT
        {
            public Int32 DiskNumber;
            public Int64 StartingOffset;
            public Int64 ExtentLength;
        }

         partial class Native
        {
            /// <summary>
            /// These are Win32 generic access rights, share flags and a creation disposition, in
            /// their standard numeric values, as used when opening a device handle with CreateFile.
            /// </summary>
            public const uint GENERIC_ALL = 0x10000000;
            public const uint GENERIC_EXECUTE = 0x20000000;
            public const uint GENERIC_WRITE = 0x40000000;
            public const uint GENERIC_READ = 0x80000000;
            public const uint FILE_SHARE_READ = 0x00000001;
            public const uint FILE_SHARE_WRITE = 0x00000002;
            public const uint OPEN_EXISTING = 3;
            public const uint FILE_ATTRIBUTE_READONLY = 0x00000001;
            /// <summary>
            /// This is the Win32 error reported when an output buffer is too small for the
            /// requested data.
            /// </summary>
            public const int ERROR_INSUFFICIENT_BUFFER = 122;
            /// <summary>
            /// This is the Win32 control code for reading a disk's partition layout; its output
            /// starts with DRIVE_LAYOUT_INFORMATION_EX.
            /// </summary>
            public const uint IOCTL_DISK_GET_DRIVE_LAYOUT_EX = 0x00070050;

            /// <summary>
            /// Tells which union member is meaningful: Mbr for MBR disks, Gpt for GPT disks, and
            /// neither for raw disks.
            /// </summary>
            public enum PARTITION_STYLE : uint
            {
                PARTITION_STYLE_MBR = 0,
                PARTITION_STYLE_GPT = 1,
                PARTITION_STYLE_RAW = 2
            }

            /// <summary>
            /// Explicit offsets make these structs match the native layout byte for byte. Moving
            /// one offset misreads every field that depends on it.
            /// </summary>
            [StructLayout(LayoutKind.Explicit)]
            public struct DRIVE_LAYOUT_INFORMATION_MBR
            {
                [FieldOffset(0)]
                public uint Signature;
            }

            /// <summary>
            /// The 16-byte DiskId is followed by two 8-byte values at 16 and 24 and a count at 32.
            /// With 8-byte alignment the struct occupies 40 bytes.
            /// </summary>
            [StructLayout(LayoutKind.Explicit)]
            public struct DRIVE_LAYOUT_INFORMATION_GPT
            {
                [FieldOffset(0)]
                public Guid DiskId;
                [FieldOffset(16)]
                public long StartingUsableOffset;
                [FieldOffset(24)]
                public long UsableLength;
                [FieldOffset(32)]
                public uint MaxPartitionCount;
            }
            
            /// <summary>
            /// Mbr and Gpt overlap at offset 8 as a union. The 40-byte GPT part ends at 48, where
            /// the first partition entry begins. Only that first entry is declared; further entries
            /// follow in the returned buffer at 144-byte steps.
            /// </summary>
            [StructLayout(LayoutKind.Explicit)]
            public struct DRIVE_LAYOUT_INFORMATION_EX
            {
                [FieldOffset(0)]
                public PARTITION_STYLE PartitionStyle;
                [FieldOffset(4)]
                public uint PartitionCount;
                [FieldOffset(8)]
                public DRIVE_LAYOUT_INFORMATION_MBR Mbr;
                [FieldOffset(8)]
                public DRIVE_LAYOUT_INFORMATION_GPT Gpt;
                [FieldOffset(48)]
                public PARTITION_INFORMATION_EX PartitionEntry;
            }


            /// <summary>
            /// Name holds 36 UTF-16 characters (72 bytes) inline from offset 40, so the struct
            /// spans 112 bytes. CharSet.Unicode makes ByValTStr use two bytes per character.
            /// </summary>
            [StructLayout(LayoutKind.Explicit, CharSet = CharSet.Unicode)]
            public struct PARTITION_INFORMATION_GPT
            {
                [FieldOffset(0)]
                public Guid PartitionType;
                [FieldOffset(16)]
                public Guid PartitionId;
                [FieldOffset(32)]
                public ulong Attributes;
                [FieldOffset(40), MarshalAs(UnmanagedType.ByValTStr, SizeConst = 36)]
                public string Name;
            }

            [StructLayout(LayoutKind.Explicit)]
            public struct PARTITION_INFORMATION_MBR
            {
                public const byte PARTITION_ENTRY_UNUSED = 0x00;       // Entry unused
                public const byte PARTITION_FAT_12 = 0x01;       // 12-bit FAT entries
                public const byte PARTITION_FAT_16 = 0x04;       // 16-bit FAT entries
                public const byte PARTITION_EXTENDED = 0x05;       // Extended partition entry
                public const byte PARTITION_IFS = 0x07;       // IFS Partition
                public const byte PARTITION_FAT32 = 0x0B;       // 32-bit FAT entries
                public const byte PARTITION_LDM = 0x42;       // LDM Partition 
                public const byte PARTITION_NTFT = 0x80;       // NTFT uses high order bits
                public const byte PARTITION_VALID_NTFT = 0xC0;       // Valid bits for NTFT partition table entries

                /// <summary>
                /// I1 marshals each flag as a single byte, so the three fields fit in bytes 0 to 2
                /// and HiddenSectors stays aligned at 4.
                /// </summary>
                [FieldOffset(0), MarshalAs(UnmanagedType.U1)]
                public byte PartitionType;
                [FieldOffset(1), MarshalAs(UnmanagedType.I1)]
                public bool BootIndicator;
                [FieldOffset(2), MarshalAs(UnmanagedType.I1)]
                public bool RecognizedPartition;
                [FieldOffset(4)]
                public uint HiddenSectors;
            }



            /// <summary>
            /// Offsets 8 to 24 sit on 8-byte boundaries after the 4-byte PartitionStyle. Mbr and
            /// Gpt overlap at 32, and the 112-byte GPT part makes the whole struct 144 bytes.
            /// </summary>
            [StructLayout(LayoutKind.Explicit)]
            public struct PARTITION_INFORMATION_EX
            {
                [FieldOffset(0)]
                public PARTITION_STYLE PartitionStyle;
                [FieldOffset(8)]
                public long StartingOffset;
                [FieldOffset(16)]
                public long PartitionLength;
                [FieldOffset(24)]
                public uint PartitionNumber;
                /// <summary>
                /// I1 keeps this flag to one byte at 28, as in the native layout.
                /// </summary>
                [FieldOffset(28), MarshalAs(UnmanagedType.I1)]
                public bool RewritePartition;
                [FieldOffset(32)]
                public PARTITION_INFORMATION_MBR Mbr;
                [FieldOffset(32)]
                public PARTITION_INFORMATION_GPT Gpt;
            }
        }
        #endregion
    }
}
