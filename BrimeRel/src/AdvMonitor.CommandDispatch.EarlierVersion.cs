/*
 * Drives backup jobs from a polled command file, reports Exchange brick-level backup progress, and
 * declares disk-layout interop types. StartMonitorAdv starts a thread that calls StartAdvBackup
 * every ten seconds. When the admin command file exists in the IBCOMMON folder, StartAdvBackup
 * fetches the command text through getParameterDelegate and hands it to GetCommandInfoandLunch.
 * That method picks a backup starter from the fourth command line and writes the starter's boolean
 * outcome to the status file named by ADMSTATUS. CalculateExchBrickBackupProgress separately turns
 * a pipe-delimited progress file into an XML item, sends it over TCP and mirrors it to a UI file,
 * using the same strLocalPath and IBCOMMON folder.
 */
using System;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using AdvanceBackup;
using ExchDBBkp;
using IDComponent;
using IDComponent.AppResource;
using IDComponent.Logger;
using IDComponent.TCP;
using IDComponent.Utility;
using IDComponent.VSS;
using IDComponent.WindowsAPI;
using Office365Backup;
using office365lib;
using RemoteManagement;
using SQLWrapperdll;
using VmwareBackup;
using Microsoft.Win32;
using HypervDiskImageBackup;
namespace BrimeRel
{
    internal partial class AdvMonitor
    {
        /// <summary>
        /// Builds one progress snapshot per call. The caller owns the stopwatch, so elapsed time
        /// counts from whenever the caller started it. Any failure is traced, and the call returns
        /// without sending anything.
        /// </summary>
        private void CalculateExchBrickBackupProgress(string appUserName, Stopwatch swStopWatch, ProgressType progressType)
        {
            // Stays empty when the file is missing or unreadable, which the check after the first
            // try block turns into an early return.
            string sData = string.Empty;

            TimeSpan ts = TimeSpan.Zero;
            TimeSpan stimeleft = TimeSpan.Zero;
            decimal timeleftinms = 0;

            string sXML = "";
            int completedfiles = 0;
            int remainingfiles = 0;
            Int64 completedsize = 0;
            Int64 totalsize = 0;

            int totpercentage = 0;
            string sFiles = "";

            OpType operationType = OpType.ExchBrickLevelBkpProgress;

            try
            {
               
                if (File.Exists(strLocalPath + IBCOMMON + "\\" + "ExchBrickBackupProgress.txt"))
                {
                    // FileShare.Read lets this read run while other readers hold the file open. If
                    // a writer holds it exclusively the open throws, and that is only traced.
                    using (FileStream fs = new FileStream(strLocalPath + IBCOMMON + "\\" + "ExchBrickBackupProgress.txt", FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (StreamReader sr = new StreamReader(fs))
                        {
                            sData = sr.ReadToEnd();
                            // Trimming removes a trailing newline so the last field parses as a
                            // number.
                            sData = sData.Trim();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace(objUtil.FormatExceptionData(ex));
            }

            if (String.IsNullOrEmpty(sData))
            {
                objUtil.Write_Trace("AdvMonitor.CalculateExchBrickBackupProgress sProgressData is empty.");
                return;
            }

            try
            {
                // Field 0 is not read. Fields 1 to 5 are percentage, total size, completed size,
                // completed file count and remaining file count. For "x|40|1000|400|4|6" the XML
                // gets totpers 40, totrfsize 1000, cumsize 400, completedfiles 4 and
                // remainingfiles 6.
                string[] arrCmdArgs = sData.Split('|');
                if (arrCmdArgs.Length < 6)
                {
                    objUtil.Write_Trace("AdvMonitor.CalculateExchBrickBackupProgress arrCmdArgs.Length: " + Convert.ToString(arrCmdArgs.Length));
                    return;
                }

                // A non-numeric or out-of-range field throws here and is caught by the handler
                // below, so that snapshot produces no message and no UI file.
                totpercentage = Convert.ToInt32(arrCmdArgs[1]);
                totalsize = Convert.ToInt64(arrCmdArgs[2]);
                completedsize = Convert.ToInt64(arrCmdArgs[3]);
                completedfiles = Convert.ToInt32(arrCmdArgs[4]);
                remainingfiles = Convert.ToInt32(arrCmdArgs[5]);

                ts = swStopWatch.Elapsed;
                // Only the Hours, Minutes and Seconds components are formatted, so 1h 5m 9s
                // becomes "01:05:09".
                string sCumulativeETL = String.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);

                // The raw size strings are passed rather than the parsed values, and the returned
                // decimal is read as a count of seconds on the next line.
                timeleftinms = CalculateEstimatedTime(arrCmdArgs[2], arrCmdArgs[3], ts);

                stimeleft = TimeSpan.FromSeconds((Double)timeleftinms);

                string sTotalEstimatedTimeleft = String.Format("{0:00}:{1:00}:{2:00}", stimeleft.Hours,
                                                               stimeleft.Minutes, stimeleft.Seconds);

                // The isincremental attribute is true only when sFiles contains "incremental" in
                // any letter case.
                sXML = String.Format("<item desc=\"{0}\" totpers=\"{1}\" telapse=\"{2}\" tleft=\"{3}\"  isincremental=\"{4}\" completedfiles=\"{5}\" remainingfiles=\"{6}\" cumsize=\"{7}\" totrfsize=\"{8}\"/>", "BrickLevelBkpProgress", totpercentage, sCumulativeETL, sTotalEstimatedTimeleft, (sFiles.IndexOf("incremental", StringComparison.OrdinalIgnoreCase) >= 0), Convert.ToString(completedfiles), Convert.ToString(remainingfiles), Convert.ToString(completedsize), Convert.ToString(totalsize));

                // The progress type's integer value and "::" go in front of the XML, so the
                // receiver can tell the kind of progress before parsing.
                IDComponent.TCPIP.Instance.SendMessage(new IDComponent.TCP.ProgressResponse("", ((int)progressType).ToString() + "::" + sXML, operationType, appUserName, String.Empty, null));

                // This is written after the send, so if SendMessage throws, the UI file keeps its
                // previous snapshot.
                File.WriteAllText(strLocalPath + IBCOMMON + "\\" + "exchbrickbkpprogress_ui.txt", sXML);

                objUtil.Write_Trace("BrickLevelBkpProgress: " + sXML + "\nTotalSize=" + Convert.ToString(totalsize) + " CompletedSize=" + Convert.ToString(completedsize) + " TimeElaped=" + ts.TotalSeconds.ToString() + "Time Left = " + timeleftinms.ToString());
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in AdvMonitor.CalculateExchBrickBackupProgress: " + ex.ToString());
            }

        }

        private void GetCommandInfoandLunch(string cmdParams, string strAdmStatus)
        {
            string source = string.Empty;
            string jobId = string.Empty;
            string cmdArgs = cmdParams;
            string ExchName = string.Empty;
            string password = string.Empty;
            try
            {
                // RemoveEmptyEntries drops blank lines, so "src\n\njob" still yields two fields. A
                // CRLF command leaves "\r" on each field, which the TrimEnd calls below strip.
                string[] arrCmdParams = cmdArgs.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                if (arrCmdParams.Length >= 2)
                {
                    source = arrCmdParams[0].TrimEnd('\r', '\n');
                    jobId = arrCmdParams[1].TrimEnd('\r', '\n');
                    if (arrCmdParams.Length >= 3)
                    {
                        ExchName = arrCmdParams[2].TrimEnd('\r', '\n');
                    }

                    if (arrCmdParams.Length >= 4)
                    {
                        if (arrCmdParams[3].TrimEnd('\r', '\n') == "Exchange Server")
                        {
                            // The ExchVersion profile value is read into password and decides the
                            // path: "2010" or "2013" runs StartExchangeBackup, and any other value
                            // falls back to LaunchAdvacnceProcess.
                            objUtil.ReadUserProfile(strLocalPath + IBCOMMON + "\\", IBWININI, ELMERAIDRIVE, "ExchVersion", ref password);
                            if (password == "2010" || password == "2013")
                            {
                                string vssBackup = string.Empty;
                                if (arrCmdParams.Length >= 5)
                                {
                                    // Unlike the first four fields, this one is passed without
                                    // TrimEnd.
                                    vssBackup = arrCmdParams[4];
                                }

                                if (StartExchangeBackup(source, jobId, ExchName, strAdmStatus, vssBackup))
                                {
                                    // The status file gets "3" when the starter returns true and
                                    // "1" when it returns false. Every typed branch below follows
                                    // the same pattern, and this method writes no status for the
                                    // LaunchAdvacnceProcess paths.
                                    objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "3", Encoding.Unicode);
                                }
                                else
                                {
                                    objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "1", Encoding.Unicode);
                                }
                            }
                            else
                            {
                                LaunchAdvacnceProcess(source, jobId, ExchName, strAdmStatus);
                            }
                        }
                        else if (arrCmdParams[3].TrimEnd('\r', '\n') == "SQL Server")
                        {
                            string vssBackup = string.Empty;
                            if (arrCmdParams.Length >= 5)
                            {
                                vssBackup = arrCmdParams[4];
                            }

                            // The SQL, VMware, disk image, machine and Office 365 starters take no
                            // source argument; only the Exchange and Hyper-V starters receive it.
                            if (StartSQLBackup(jobId, ExchName, strAdmStatus, vssBackup))
                            {
                                objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "3", Encoding.Unicode);
                            }
                            else
                            {
                                objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "1", Encoding.Unicode);
                            }
                        }
                        else if (arrCmdParams[3].TrimEnd('\r', '\n') == "VMware")
                        {
                            string vssBackup = string.Empty;
                            if (arrCmdParams.Length >= 5)
                            {
                                vssBackup = arrCmdParams[4];
                            }

                            if (StartVMwareBackup(jobId, ExchName, strAdmStatus, vssBackup))
                            {
                                objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "3", Encoding.Unicode);
                            }
                            else
                            {
                                objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "1", Encoding.Unicode);
                            }

                        }
                        else if (arrCmdParams[3].TrimEnd('\r', '\n') == "Hyper-V")
                        {
                            string vssBackup = string.Empty;
                            if (arrCmdParams.Length >= 5)
                            {
                                vssBackup = arrCmdParams[4];
                            }
                            string[] sHyperVjobid = arrCmdParams[0].TrimEnd('\r', '\n').Split(new char[] { '\b' }, StringSplitOptions.RemoveEmptyEntries);
                            if (sHyperVjobid.Length > 1)
                            {
                                source = sHyperVjobid[0];
                                jobId = sHyperVjobid[1];
                            }
                            if (StartHyperVBackup(source, jobId, ExchName, strAdmStatus, vssBackup))
                            {
                                objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "3", Encoding.Unicode);
                            }
                            else
                            {
                                objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "1", Encoding.Unicode);
                            }

                        }
                        else if (arrCmdParams[3].TrimEnd('\r', '\n') == "DiskImage")
                        {
                            string vssBackup = string.Empty;
                            if (arrCmdParams.Length >= 5)
                            {
                                vssBackup = arrCmdParams[4];
                            }

                            if (StartDiskImageBackup(jobId, ExchName, strAdmStatus, vssBackup))
                            {
                                objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "3", Encoding.Unicode);
                            }
                            else
                            {
                                objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "1", Encoding.Unicode);
                            }
                        }
                        else if (arrCmdParams[3].TrimEnd('\r', '\n') == "MachineBackup")
                        {
                            string DoVss = string.Empty;
                            if (arrCmdParams.Length >= 5)
                            {
                                DoVss = arrCmdParams[4];
                            }

                            if (StartSystemBackup(jobId, ExchName, strAdmStatus, DoVss))
                            {
                                objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "3", Encoding.Unicode);
                            }
                            else
                            {
                                objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "1", Encoding.Unicode);
                            }

                        }
                        else if (arrCmdParams[3].TrimEnd('\r', '\n') == "Office 365")
                        {
                            // Pauses 100 ms before starting the Office 365 job; this is the only
                            // branch with a delay ahead of its starter.
                            System.Threading.Thread.Sleep(100);
                            string DoVss = string.Empty;
                            if (arrCmdParams.Length >= 5)
                            {
                                DoVss = arrCmdParams[4];
                            }

                            if (StartOffice365Backup(jobId, ExchName, strAdmStatus, DoVss))
                            {
                                objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "3", Encoding.Unicode);
                            }
                            else
                            {
                                objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "1", Encoding.Unicode);
                            }
                            
                        }
                    }
                    else
                    {
                        LaunchAdvacnceProcess(source, jobId, ExchName, strAdmStatus);
                    }
                }
                // Reached on every path that does not throw, even when nothing was dispatched, so
                // each pass ends with a 100 ms pause.
                Thread.Sleep(100);
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("ERROR GetCommandInfo:" + ex.ToString());
            }
        }

        /// <summary>
        /// Returns right after starting the thread. The thread is a foreground thread by default,
        /// so its endless loop keeps the process alive, and each call to this method starts another
        /// independent polling loop.
        /// </summary>
        public void StartMonitorAdv()
        {
            try
            {
                Thread myThread = new Thread(() => { this.LaunchAdvThread(); });
                myThread.Start();
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("ERROR StartVSS:" + ex.ToString());
            }
        }

        private void StartAdvBackup()
        {
            try
            {
                // The admin command file's existence is the trigger. This method does not read its
                // contents and uses only what getParameterDelegate returns.
                if (Util.FileExists_Long(strLocalPath + IBCOMMON + "\\" + ADMIN_ADV_FILE))
                {
                    string CmdParameters = getParameterDelegate();
                    GetCommandInfoandLunch(CmdParameters, ADMSTATUS);
                    // Cleared only after dispatch returns on this same thread, so the next poll
                    // cannot pick up the same parameters. If getParameterDelegate throws, the
                    // clear is skipped.
                    AdvanceBackupInterface.AdvanceCmdParameters = string.Empty;
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("ERROR StartAdvBackup:" + ex.ToString());
            }
        }

        private void LaunchAdvThread()
        {
            // Sleeps before the first check, so the first command is picked up no sooner than ten
            // seconds after start. A long-running dispatch delays later polls by its own duration,
            // and the loop has no exit.
            while (true)
            {
                System.Threading.Thread.Sleep(10000);
                StartAdvBackup();
            }
        }

        /// <summary>
        /// HyperV Specific structs, class, and func, common structs, values needed for multiple functions
        /// 
        /// </summary>
        #region HyperVConstants

        public struct DISK_EXTENT
        {
            /// <summary>
            /// Describes one extent as a disk number plus the byte offset and length of that extent
            /// on the disk.
            /// </summary>
            public Int32 DiskNumber;
            public Int64 StartingOffset;
            public Int64 ExtentLength;
        }
        /// <summary>
        /// NumberOfExtents tells how many entries of Extents are filled.
        /// </summary>
        public struct VOLUME_DISK_EXTENTS
        {
            public UInt32 NumberOfExtents;
            /// <summary>
            /// ByValArray with SizeConst 10 makes the marshaler copy exactly ten inline extents, so
            /// only the first ten extents fit in one instance.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public DISK_EXTENT[] Extents;
        }

        public class DiskInfo
        {
            public string size { get; set; }

            public string physicalSectorSize { get; set; }

            public string bootFromdisk { get; set; }

            public string index { get; set; }
        }

        /// <summary>
        /// Win32 constants and explicit-layout structs for reading a disk's partition table with
        /// IOCTL_DISK_GET_DRIVE_LAYOUT_EX. Each FieldOffset matches the native byte layout, so
        /// moving a field breaks marshaling.
        /// </summary>
        private class Native
        {

            /// <summary>
            /// Access-right flags that combine with bitwise OR.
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
            /// Win32 error 122 reports that an output buffer was too small for the data.
            /// </summary>
            public const int ERROR_INSUFFICIENT_BUFFER = 122;
            public const uint IOCTL_DISK_GET_DRIVE_LAYOUT_EX = 0x00070050;

            /// <summary>
            /// Mbr and Gpt share offset 8 as a union, so only the one matching PartitionStyle holds
            /// meaningful data.
            /// </summary>
            [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
            public struct DRIVE_LAYOUT_INFORMATION_EX
            {
                [System.Runtime.InteropServices.FieldOffset(0)]
                public PARTITION_STYLE PartitionStyle;

                [System.Runtime.InteropServices.FieldOffset(4)]
                public UInt32 PartitionCount;

                [System.Runtime.InteropServices.FieldOffset(8)]
                public DRIVE_LAYOUT_INFORMATION_MBR Mbr;

                [System.Runtime.InteropServices.FieldOffset(8)]
                public DRIVE_LAYOUT_INFORMATION_GPT Gpt;

                /// <summary>
                /// Offset 48 follows the larger union member: the GPT layout ends at byte 36 and
                /// pads to 40, and 8 plus 40 gives 48. Only the first partition entry is mapped
                /// here, and later entries follow in the native buffer at 144-byte steps.
                /// </summary>
                [System.Runtime.InteropServices.FieldOffset(48)]
                public PARTITION_INFORMATION_EX PartitionEntry;
            }

            [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
            public struct PARTITION_INFORMATION_EX
            {
                [System.Runtime.InteropServices.FieldOffset(0)]
                public PARTITION_STYLE PartitionStyle;

                [System.Runtime.InteropServices.FieldOffset(8)]
                public Int64 StartingOffset;

                [System.Runtime.InteropServices.FieldOffset(16)]
                public Int64 PartitionLength;

                [System.Runtime.InteropServices.FieldOffset(24)]
                public UInt32 PartitionNumber;

                /// <summary>
                /// I1 marshals the flag as one byte to match native BOOLEAN; default bool
                /// marshaling would use four bytes.
                /// </summary>
                [System.Runtime.InteropServices.FieldOffset(28)]
                [System.Runtime.InteropServices.MarshalAs(UnmanagedType.I1)]
                public Boolean RewritePartition;

                /// <summary>
                /// A union at offset 32; with the GPT member's 112 bytes this gives the 144-byte
                /// entry size.
                /// </summary>
                [System.Runtime.InteropServices.FieldOffset(32)]
                public PARTITION_INFORMATION_MBR Mbr;

                [System.Runtime.InteropServices.FieldOffset(32)]
                public PARTITION_INFORMATION_GPT Gpt;
            }

            /// <summary>
            /// PartitionStyle selects which union member in the structs above is valid.
            /// </summary>
            public enum PARTITION_STYLE : uint
            {
                PARTITION_STYLE_MBR = 0x00,
                PARTITION_STYLE_GPT = 0x01,
                PARTITION_STYLE_RAW = 0x02
            }

            [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
            public struct PARTITION_INFORMATION_MBR
            {
                /// <summary>
                /// Named partition-type byte values to compare against PartitionType.
                /// </summary>
                public const Byte PARTITION_ENTRY_UNUSED = 0x00;
                public const Byte PARTITION_FAT_12 = 0x01;
                public const Byte PARTITION_FAT_16 = 0x04;
                public const Byte PARTITION_EXTENDED = 0x05;
                public const Byte PARTITION_IFS = 0x07;
                public const Byte PARTITION_FAT32 = 0x0B;
                public const Byte PARTITION_LDM = 0x42;
                public const Byte PARTITION_NTFT = 0x80;
                public const Byte PARTITION_VALID_NTFT = 0xc0;

                [System.Runtime.InteropServices.FieldOffset(0)]
                [System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
                public Byte PartitionType;

                [System.Runtime.InteropServices.FieldOffset(1)]
                [System.Runtime.InteropServices.MarshalAs(UnmanagedType.I1)]
                public Boolean BootIndicator;

                [System.Runtime.InteropServices.FieldOffset(2)]
                [System.Runtime.InteropServices.MarshalAs(UnmanagedType.I1)]
                public Boolean RecognizedPartition;


                /// <summary>
                /// Byte 3 is alignment padding before this 32-bit field.
                /// </summary>
                [System.Runtime.InteropServices.FieldOffset(4)]
                public UInt32 HiddenSectors;
            }

            [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
            public struct PARTITION_INFORMATION_GPT
            {
                [System.Runtime.InteropServices.FieldOffset(0)]
                public Guid PartitionType;

                [System.Runtime.InteropServices.FieldOffset(16)]
                public Guid PartitionId;

                [System.Runtime.InteropServices.FieldOffset(32)]
                public UInt64 Attributes;

                /// <summary>
                /// Name holds up to 36 UTF-16 units (72 bytes), which ends the struct at byte 112.
                /// </summary>
                [System.Runtime.InteropServices.FieldOffset(40)]
                [System.Runtime.InteropServices.MarshalAs(UnmanagedType.ByValTStr, SizeConst = 36)]
                public String Name; // wchar_t string
            }

            /// <summary>
            /// Describes a GPT disk's identifier, its usable byte range and how many entries its
            /// partition table can hold.
            /// </summary>
            [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
            public struct DRIVE_LAYOUT_INFORMATION_GPT
            {
                [System.Runtime.InteropServices.FieldOffset(0)]
                public Guid DiskId;

                [System.Runtime.InteropServices.FieldOffset(16)]
                public Int64 StartingUsableOffset;

                [System.Runtime.InteropServices.FieldOffset(24)]
                public Int64 UsableLength;

                [System.Runtime.InteropServices.FieldOffset(32)]
                public UInt32 MaxPartitionCount;
            }

            /// <summary>
            /// Only the MBR disk signature is mapped.
            /// </summary>
            [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
            public struct DRIVE_LAYOUT_INFORMATION_MBR
            {
                [System.Runtime.InteropServices.FieldOffset(0)]
                public UInt32 Signature;
            }
        }

        #endregion HyperVConstants
    }
}
