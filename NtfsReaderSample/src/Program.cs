/*
 * Command-line tool that refreshes a backup metadata archive (IDMetadata.dat, kept beside the main
 * database) from the drives listed in a text file, with the work chosen by a mode argument. Main
 * reads four arguments, sets the static statusPath and zipFilePath, creates util, then calls
 * PopulateDriveList, which splits the drives into the shared NTFS and non-NTFS dictionaries that
 * every later method reads. Depending on the mode, it probes NTFS drives through NtfsReader,
 * rebuilds "_NTFS" and "_FAT" side databases, or replays per-drive change lists into ACL records.
 * Updated database files are zipped back into the archive and then deleted, and the outcome is
 * reported by writing SUCCESS or FAILURE into the status file.
 */
using IDComponent.Utility;
using System;
using System.IO;
using System.Collections.Generic;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

using System.Runtime.InteropServices;
using System.IO.Filesystem.Ntfs;

using IDComponent.BackupRestore;
using System.Diagnostics;
using Microsoft.Win32;

namespace NtfsReaderSample
{
    /// <summary>
    /// All state is static and process-wide. Main must create util, set statusPath and zipFilePath,
    /// and fill both drive dictionaries before any other method runs, because each of them traces
    /// through util and reads these fields.
    /// </summary>
    class Program
    {
        #region Variables

        /// <summary>
        /// Created in Main from the executable folder and args[1]. Every method logs through it,
        /// and PopulateDriveList also asks it for each drive's file-system format.
        /// </summary>
        static Util util = null;

        /// <summary>
        /// Maps a one-character drive letter such as "C" to the first '#' field of its line in
        /// globalpath.txt, for drives whose format reports exactly "NTFS". The value is handed to
        /// NtfsReader and GetNodes, and it replaces "C:\" when change-list lines are rewritten.
        /// </summary>
        static Dictionary<string, string> driveList = new Dictionary<string, string>();
        /// <summary>
        /// Same key/value layout for drives of any other format. These drives are walked with
        /// FindFirstFile/FindNextFile and recorded in a separate "_FAT" database instead of going
        /// through NtfsReader.
        /// </summary>
        static Dictionary<string, string> nonNTFSdriveList = new Dictionary<string, string>();

        /// <summary>
        /// Status file in the log folder, named by mode; it ends up holding "SUCCESS" or "FAILURE".
        /// It stays empty for any mode other than the five recognized ones.
        /// </summary>
        static string statusPath = string.Empty;

        /// <summary>
        /// The archive named IDMetadata.dat in the main database's folder. Each mode either
        /// extracts from it or zips updated databases back into it.
        /// </summary>
        static string zipFilePath = string.Empty;

        #endregion Variables

        #region Methods

        #region API

        /// <summary>
        /// Win32 directory enumeration used by EnumerateSubFolders. A handle returned by
        /// FindFirstFile must be released with FindClose once FindNextFile returns false.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr FindFirstFile(string lpFileName, ref WIN32_FIND_DATA lpFindFileData);

        [System.Runtime.InteropServices.DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool FindNextFile(IntPtr hFindFile, ref WIN32_FIND_DATA lpFindFileData);

        [System.Runtime.InteropServices.DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool FindClose(IntPtr hFindFile);

        #endregion API

        #region Main
        /// <summary>
        /// Expects four arguments: args[0] is the main database path, args[1] the folder holding
        /// globalpath.txt (also passed to Util), args[2] the log folder for status files and
        /// per-drive change lists, and args[3] the mode. With fewer than four, it returns without
        /// writing any status file.
        /// </summary>
        static void Main(string[] args)
        {
            string MainDBFilePath = string.Empty;
            string globalpath = string.Empty;
            string mode = string.Empty;
            string ntfsReaderLogPath = string.Empty;
            string TempPath = string.Empty;
            string Path = string.Empty;

            try
            {
                string execPath = Util.GetLocalPath();

                // Normalizes to a trailing backslash, e.g. "D:\App" becomes "D:\App\", before it
                // is handed to Util.
                if (!execPath.EndsWith(@"\"))
                    execPath += @"\";

                if (args.Length == 0 || args.Length < 4)
                {
                    return;
                }


                MainDBFilePath = args[0];
                ntfsReaderLogPath = args[2];
                Path = args[1];
                mode = args[3];

                //read drive list from global path  txt
                globalpath = Path + @"\globalpath.txt";
                // Chooses the status file by mode: PROCESSBITMAPERROR gives
                // ntfsReaderProcessError.txt, UPDATE and UPDATENTFS give ntfsReaderSync.txt, and
                // UPDATEACL and UPDATEACLNTFS give ntfsReaderSyncComplete.txt. The comparisons are
                // case-sensitive, so "update" matches nothing.
                if (mode.Equals("PROCESSBITMAPERROR"))
                {
                    statusPath = ntfsReaderLogPath + @"\" + "ntfsReaderProcessError.txt";
                }
                else if (mode.Equals("UPDATE") || mode.Equals("UPDATENTFS"))
                {
                    statusPath = ntfsReaderLogPath + @"\" + "ntfsReaderSync.txt";
                }
                else if (mode.Equals("UPDATEACL") || mode.Equals("UPDATEACLNTFS"))
                {
                    statusPath = ntfsReaderLogPath + @"\" + "ntfsReaderSyncComplete.txt";
                }

                string dbParentPath = System.IO.Path.GetDirectoryName(MainDBFilePath);

                if (!dbParentPath.EndsWith(@"\"))
                    dbParentPath += @"\";

                // For example, args[0] "D:\Data\main.db" gives dbParentPath "D:\Data\" and
                // zipFilePath "D:\Data\IDMetadata.dat".
                zipFilePath = dbParentPath + "IDMetadata.dat";


                
                // below lines are not used anymore as we no longer remove and add ntfs reader folder, rather overwrite existing healthy entries
                string[] stringSeparators = new string[] { "IBCOMMON" };
                var result = ntfsReaderLogPath.Split(stringSeparators, StringSplitOptions.RemoveEmptyEntries);

                // util must exist before PopulateDriveList runs, because that method traces
                // through util and uses it to look up drive formats.
                util = new Util(execPath, Path);

                util.Write_SystemBkpRestrTrace("NtfsReader: Launched", Util.Operation.None);

                //read drive list from global path  txt
                PopulateDriveList(globalpath);

                // The bitmap probe runs before the archive check, so this mode works even when
                // IDMetadata.dat is missing. SUCCESS is written only if
                // ProcessDrivesForBitMapError returns without throwing.
                if (mode.Equals("PROCESSBITMAPERROR"))
                {
                    ProcessDrivesForBitMapError();
                    File.WriteAllText(statusPath, "SUCCESS");
                    util.Write_SystemBkpRestrTrace("NtfsReader:ProcessDrivesForBitMapError: Exited", Util.Operation.None);
                    return;
                }

                // Every remaining mode extracts from or rewrites the archive, so a missing archive
                // ends the run with FAILURE.
                if (!File.Exists(zipFilePath))
                {
                    File.WriteAllText(statusPath, "FAILURE");
                    util.Write_SystemBkpRestrTrace("NtfsReader: File does not exist:" + zipFilePath, Util.Operation.None);
                    Thread.Sleep(500);
                    return;
                }

                // The timestamp is taken before the mode's work so the check below can tell
                // whether a worker wrote the status file itself. For a file that doesn't exist,
                // .NET returns 1601-01-01 UTC instead of throwing.
                DateTime statusStamp = File.GetLastWriteTimeUtc(statusPath);
                Stopwatch stopWatch1 = new Stopwatch();
                if (mode.Equals("UPDATE"))
                {
                    //update NTFS for USN parsed fiels from change jounral
                    stopWatch1.Restart();
                    // Rebuilds the _NTFS side database, and the _FAT one when non-NTFS drives
                    // exist, then zips them into the archive.
                    UpdateForIncrementalBackup(MainDBFilePath, ntfsReaderLogPath);
                    stopWatch1.Stop();
                    util.Write_SystemBkpRestrTrace("NtfsReader:UpdateForIncrementalBackup::Time taken to execute UpdateForIncrementalBackup: " + stopWatch1.Elapsed.ToString(), Util.Operation.None);
                }
                else if(mode.Equals("UPDATEACL"))
                {
                    stopWatch1.Restart();
                    //update ACL for USN parsed fiels from change jounral
                    UpdateOnlyACLintoDB(Path, MainDBFilePath, ntfsReaderLogPath);
                    stopWatch1.Stop();
                    util.Write_SystemBkpRestrTrace("NtfsReader:UpdateOnlyACLintoDB::Time taken to execute UpdateOnlyACLintoDB: " + stopWatch1.Elapsed.ToString(), Util.Operation.None);
                }
                else if(mode.Equals("UPDATENTFS"))
                {
                    stopWatch1.Restart();
                    UpdateNTFSDBIfBitMapError(MainDBFilePath, ntfsReaderLogPath);
                    stopWatch1.Stop();
                    util.Write_SystemBkpRestrTrace("NtfsReader:UpdateNTFSDBIfBitMapError::Time taken to execute UpdateNTFSDBIfBitMapError: " + stopWatch1.Elapsed.ToString(), Util.Operation.None);

                }
                else if(mode.Equals("UPDATEACLNTFS"))
                {
                    stopWatch1.Restart();
                    //update ACL for USN parsed fiels from change jounral
                    UpdateOnlyACLintoDB_UpdateNTFS(Path, MainDBFilePath, ntfsReaderLogPath);
                    stopWatch1.Stop();
                    util.Write_SystemBkpRestrTrace("NtfsReader:UpdateOnlyACLintoDB_UpdateNTFS::Time taken to execute UpdateOnlyACLintoDB_UpdateNTFS: " + stopWatch1.Elapsed.ToString(), Util.Operation.None);

                }

                // SUCCESS is written when the status file was left untouched, or when it was
                // touched but doesn't read "FAILURE". A FAILURE written by a worker before an
                // early return, such as a missing database, is therefore kept.
                if (File.GetLastWriteTimeUtc(statusPath) == statusStamp || !File.ReadAllText(statusPath).Equals("FAILURE"))
                    File.WriteAllText(statusPath, "SUCCESS");

                util.Write_SystemBkpRestrTrace("NtfsReader: Exited", Util.Operation.None);
                Thread.Sleep(500);
            }
            catch (Exception ex)
            {
                // Any exception from a worker lands here, including those the workers log and
                // rethrow, and it forces FAILURE.
                File.WriteAllText(statusPath, "FAILURE");
                util.Write_SystemBkpRestrTrace("NtfsReader:" + ex.Message.ToString(), Util.Operation.None);
            }



        }

        #endregion Main
        #region Testing

        /// <summary>
        /// For NTFS drives, extracts the archive into its own folder and calls
        /// GetFileExistOrNotInfoFromDatabase on the main database with the NTFS drive list. For
        /// non-NTFS drives, builds a fresh dbPath + "_FAT" database by walking each drive, zips it
        /// into the archive and deletes it. Either half is skipped when its dictionary is empty.
        /// </summary>
        public static void UpdateNTFSDBIfBitMapError(string dbPath, string embDataPath)
        {
            SystemBackupACL objSysBkpRestr = null;

            util.Write_SystemBkpRestrTrace("NtfsReader : *** Entering UpdateNTFSDBIfBitMapError ***", Util.Operation.None);


            try
            {
                if (driveList.Count > 0)
                {
                    string NTFS_dbPath = dbPath + "_NTFS";

                    Stopwatch sw = new Stopwatch();
                    sw.Start();

                    string dbZipParentPath = Path.GetDirectoryName(zipFilePath);

                    if (!dbZipParentPath.EndsWith(@"\"))
                        dbZipParentPath += @"\";

                    // unzip 
                    try
                    {
                        EntireMachineBackupProcessManager embManager = new EntireMachineBackupProcessManager();
                        // An extraction failure writes FAILURE and returns before any database is
                        // opened; Main then sees that the status file changed and keeps FAILURE.
                        embManager.DotNetUnZipFile(zipFilePath, dbZipParentPath, false);
                    }
                    catch
                    {
                        File.WriteAllText(statusPath, "FAILURE");
                        util.Write_SystemBkpRestrTrace("NtfsReader:UpdateNTFSDBIfBitMapError::Unzip IDMetadata.dat DB Failed:" + zipFilePath, Util.Operation.None);
                        return;
                    }

                    sw.Stop();
                    util.Write_SystemBkpRestrTrace("NtfsReader:UpdateNTFSDBIfBitMapError::Unzipping IDMetadata.dat DB Time Taken: " + sw.Elapsed.ToString(), Util.Operation.None);


                    // 1. GET ALL THE True ENTRIES IN THE NTFS TABLE
                    // 2. UPDATE THE ISFILE_EXIST FLAG FOR THESE ENTRIES
                    sw.Restart();
                    // The main database is expected to be extracted by now. This instance is
                    // disposed at once, before the FAT half opens its own.
                    objSysBkpRestr = SystemBackupACL.GetInstance(dbPath, "");
                    objSysBkpRestr.GetFileExistOrNotInfoFromDatabase(dbPath, driveList);
                    objSysBkpRestr.DisposeItems();

                    sw.Stop();
                    util.Write_SystemBkpRestrTrace("NtfsReader:UpdateNTFSDBIfBitMapError::Reading Time File Exist Or Not Info From Database:" + sw.Elapsed.ToString(), Util.Operation.None);

                }



                if (nonNTFSdriveList.Count > 0)
                {
                    string FAT_dbPath = dbPath + "_FAT";

                    objSysBkpRestr = SystemBackupACL.GetInstance(FAT_dbPath, "");

                    foreach (KeyValuePair<string, string> kvp in nonNTFSdriveList)
                    {
                        if (!string.IsNullOrEmpty(kvp.Value))
                        {
                            // isUpdate is true here, whereas InsertForFullBackup uses the default
                            // false.
                            EnumerateFATFiles(kvp.Key, kvp.Value, FAT_dbPath, embDataPath, true);
                        }
                    }

                    // Disposal comes before the FAT file is zipped and deleted.
                    objSysBkpRestr.DisposeItems();

                    if (File.Exists(FAT_dbPath))
                    {
                        EntireMachineBackupProcessManager embManager = new EntireMachineBackupProcessManager();
                        util.Write_SystemBkpRestrTrace("NtfsReader:UpdateNTFSDBIfBitMapError:EMBdbZipPath::" + zipFilePath + " ::EMBdbPath::" + FAT_dbPath, Util.Operation.None);
                        // Adds the FAT database to the archive. If the walk produced no file,
                        // FAILURE is written below, but the method carries on.
                        embManager.DotNetZipFile(zipFilePath, FAT_dbPath);
                    }
                    else
                    {
                        File.WriteAllText(statusPath, "FAILURE");
                        util.Write_SystemBkpRestrTrace("NtfsReader:UpdateNTFSDBIfBitMapError:FATDB does not exist:" + FAT_dbPath, Util.Operation.None);
                    }

                    // Util.DeleteFileEx removes the file; if it reports failure, the failure is
                    // only logged and the status stays as it is.
                    if (File.Exists(FAT_dbPath))
                    {
                        // delete alternate data stream file and final file
                        if (!Util.DeleteFileEx(FAT_dbPath))
                        {
                            util.Write_SystemBkpRestrTrace("NtfsReader:UpdateNTFSDBIfBitMapError:FATDB exist even after final delete:" + FAT_dbPath, Util.Operation.None);
                        }
                    }
                }

                return;
            }
            catch (Exception ex)
            {
                File.WriteAllText(statusPath, "FAILURE");
                util.Write_SystemBkpRestrTrace("NtfsReader:UpdateNTFSDBIfBitMapError :" + ex.Message.ToString(), Util.Operation.None);
                // Rethrown so Main's catch also records it. This method's finally block runs
                // first.
                throw;
            }
            finally
            {
                util.Write_SystemBkpRestrTrace("***NtfsReader: Exiting UpdateNTFSDBIfBitMapError***", Util.Operation.None);

                // Disposes whichever instance was assigned last, which covers paths where an
                // exception skipped the explicit disposal.
                if (objSysBkpRestr != null)
                    objSysBkpRestr.DisposeItems();

                // Only logs a missing archive and doesn't change the status.
                if (!File.Exists(zipFilePath))
                {
                    util.Write_SystemBkpRestrTrace("NtfsReader:UpdateNTFSDBIfBitMapError:: NTFSReader-DB does not exist:" + zipFilePath, Util.Operation.None);
                }
            }

        }

        #endregion Testing

        #region NTFS Update

        /// <summary>
        /// Each line reads "&lt;value&gt;#&lt;letter&gt;". For example, "V1#C" adds key "C" with
        /// value "V1" to driveList if drive C reports "NTFS", and to nonNTFSdriveList otherwise. A
        /// line with no '#' (index out of range) or a letter seen twice (Dictionary.Add throws)
        /// writes FAILURE and rethrows, which ends the run.
        /// </summary>
        public static void PopulateDriveList(string snapshotGlobalPath)
        {
            util.Write_SystemBkpRestrTrace("NtfsReader : Entering PopulateDriveList", Util.Operation.None);

            try
            {
                string lstrLine;

                StreamReader objreader = new StreamReader(snapshotGlobalPath);
                while ((lstrLine = objreader.ReadLine()) != null)
                {
                    string[] strIndividual = lstrLine.Split('#');
                    // Only a one-character second field counts, so an empty field or "CD" is
                    // skipped without error. Text after a second '#' is ignored.
                    if (!string.IsNullOrEmpty(strIndividual[1]) && strIndividual[1].Length == 1)
                    {
                        if (util.GetDriveFormat(strIndividual[1]).Equals("NTFS"))
                        {
                            driveList.Add(strIndividual[1], strIndividual[0]);
                        }
                        else
                        {
                            nonNTFSdriveList.Add(strIndividual[1], strIndividual[0]);
                        }
                    }
                }
                objreader.Close();
            }
            catch (Exception ex)
            {
                util.Write_SystemBkpRestrTrace("NtfsReader:PopulateDriveList :" + ex.Message.ToString(), Util.Operation.None);
                File.WriteAllText(statusPath, "FAILURE");
                throw;
            }

            util.Write_SystemBkpRestrTrace("NtfsReader : Exiting PopulateDriveList", Util.Operation.None);
        }

        /// <summary>
        /// Writes every drive straight into dbPath instead of _NTFS/_FAT side files. It calls
        /// SetInitialFlagsForUpdate, then GetNodes for each NTFS drive with its last argument true,
        /// then a FAT walk for each other drive, then one CommitAll. Errors are logged and
        /// swallowed, and no status file is written.
        /// </summary>
        public static void InsertForFullBackup(string dbPath, string embDataPath)
        {
            try
            {
                SystemBackupACL objSysBkpRestr = SystemBackupACL.GetInstance(dbPath, "");

                objSysBkpRestr.SetInitialFlagsForUpdate();

                foreach (KeyValuePair<string, string> kvp in driveList)
                {
                    if (!string.IsNullOrEmpty(kvp.Value))
                    {
                        Trace.Listeners.Add(new TextWriterTraceListener(System.Console.Out));

                        NtfsReader reader = new NtfsReader(kvp.Key, kvp.Value, global::System.IO.Filesystem.Ntfs.RetrieveMode.Minimal, false);

                        reader.GetNodes(kvp.Value, dbPath, true);
                    }
                }

                foreach (KeyValuePair<string, string> kvp in nonNTFSdriveList)
                {
                    if (!string.IsNullOrEmpty(kvp.Value) && !string.IsNullOrEmpty(kvp.Value))
                    {
                        EnumerateFATFiles(kvp.Key, kvp.Value, dbPath, embDataPath);
                    }

                }

                objSysBkpRestr.CommitAll();
                objSysBkpRestr.DisposeItems();
            }
            catch (System.Exception ex)
            {
                util.Write_SystemBkpRestrTrace("NtfsReader:InsertForFullBackup :" + ex.Message.ToString(), Util.Operation.None);
            }

        }
        #endregion NTFS Update

        /// <summary>
        /// Constructs an NtfsReader for each NTFS drive with the last argument true and keeps
        /// nothing from it, so any checking happens inside the constructor, and an exception is the
        /// only signal.
        /// </summary>
        public static void ProcessDrivesForBitMapError()
        {
            util.Write_SystemBkpRestrTrace("NtfsReader : ***Entering ProcessDrivesForBitMapError***", Util.Operation.None);

            string drive = string.Empty;

            try
            {

                foreach (KeyValuePair<string, string> kvp in driveList)
                {
                    // drive is recorded before the constructor runs, so the error file names the
                    // drive whose check failed.
                    drive = kvp.Key;
                    if (!string.IsNullOrEmpty(kvp.Value))
                    {
                        util.Write_SystemBkpRestrTrace("NtfsReader:ProcessDrivesForBitMapError: Enumerating MFT records for drive:" + kvp.Key, Util.Operation.None);
                        // access each drive mft records to find if there is any bitmap error observed while accessing
                        NtfsReader objNTFS1 = new NtfsReader(kvp.Key, kvp.Value, global::System.IO.Filesystem.Ntfs.RetrieveMode.Minimal, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // The error text goes to statusPath + "_error.txt", e.g.
                // "...\ntfsReaderProcessError.txt_error.txt", before the status file is set.
                // Main's catch writes FAILURE again after the rethrow.
                File.WriteAllText(statusPath + "_error.txt", "No bitmap data available for the drive:" + drive + ". Please run the ‘chkdsk’ command on logical drives (NTFS) to perform an incremental scan.");
                File.WriteAllText(statusPath, "FAILURE");
                util.Write_SystemBkpRestrTrace("NtfsReader:ProcessDrivesForBitMapError *:" + ex.Message.ToString(), Util.Operation.None);
                throw;
            }

            util.Write_SystemBkpRestrTrace("NtfsReader : ***Exiting ProcessDrivesForBitMapError***", Util.Operation.None);
        }

        /// <summary>
        /// Rebuilds dbPath + "_NTFS" by calling NtfsReader.GetNodes for each NTFS drive with last
        /// argument false, and zips it into the archive. If that file wasn't produced, FAILURE is
        /// written and the FAT half is skipped. The _NTFS file is deleted only inside the non-NTFS
        /// branch, so with NTFS drives alone it stays on disk after zipping.
        /// </summary>
        public static void UpdateForIncrementalBackup(string dbPath, string embDataPath)
        {

            util.Write_SystemBkpRestrTrace("NtfsReader : ***Entering UpdateForIncrementalBackup***", Util.Operation.None);

            SystemBackupACL objSysBkpRestr = null;
            // Holds the key of the last NTFS drive whose processing began, or stays empty if the
            // failure came before the loop. The error file below names this drive.
            string drive = string.Empty;

            try
            {
                //
                // deal with NTFS update
                //

                string NTFS_dbPath = dbPath + "_NTFS";

                // Opened before the readers write to the same path, and disposed after them but
                // before the file is zipped.
                objSysBkpRestr = SystemBackupACL.GetInstance(NTFS_dbPath, "");


                foreach (KeyValuePair<string, string> kvp in driveList)
                {
                    drive = kvp.Key;
                    if (!string.IsNullOrEmpty(kvp.Value))
                    {
                        util.Write_SystemBkpRestrTrace("NtfsReader : Enumerating MFT records for drive:" + kvp.Key, Util.Operation.None);

                        NtfsReader objNTFS1 = new NtfsReader(kvp.Key, kvp.Value, global::System.IO.Filesystem.Ntfs.RetrieveMode.Minimal, false);
                        objNTFS1.GetNodes(kvp.Value, NTFS_dbPath, false);
                    }
                }

                objSysBkpRestr.DisposeItems();

                if (File.Exists(NTFS_dbPath))
                {
                    EntireMachineBackupProcessManager embManager = new EntireMachineBackupProcessManager();
                    util.Write_SystemBkpRestrTrace("UpdateForIncrementalBackup:EMBdbZipPath::" + zipFilePath + " ::EMBdbPath::" + NTFS_dbPath, Util.Operation.None);
                    // Adds the NTFS side database to the archive. Without that file, FAILURE is
                    // written and the method returns before any FAT work.
                    embManager.DotNetZipFile(zipFilePath, NTFS_dbPath);
                }
                else
                {
                    File.WriteAllText(statusPath, "FAILURE");
                    util.Write_SystemBkpRestrTrace("NtfsReader:UpdateForIncrementalBackup:NTFSDB does not exist:" + NTFS_dbPath, Util.Operation.None);
                    return;
                }

                //
                // deal with FAT
                //
                if (nonNTFSdriveList.Count > 0)
                {
                    // Same FAT build as in UpdateNTFSDBIfBitMapError: walk each non-NTFS drive,
                    // dispose, zip, then delete.
                    string FAT_dbPath = dbPath + "_FAT";

                    objSysBkpRestr = SystemBackupACL.GetInstance(FAT_dbPath, "");

                    foreach (KeyValuePair<string, string> kvp in nonNTFSdriveList)
                    {
                        if (!string.IsNullOrEmpty(kvp.Value))
                        {
                            EnumerateFATFiles(kvp.Key, kvp.Value, FAT_dbPath, embDataPath, true);
                        }
                    }

                    objSysBkpRestr.DisposeItems();

                    if (File.Exists(FAT_dbPath))
                    {
                        EntireMachineBackupProcessManager embManager = new EntireMachineBackupProcessManager();
                        util.Write_SystemBkpRestrTrace("UpdateForIncrementalBackup:EMBdbZipPath::" + zipFilePath + " ::EMBdbPath::" + FAT_dbPath, Util.Operation.None);
                        embManager.DotNetZipFile(zipFilePath, FAT_dbPath);
                    }
                    else
                    {
                        File.WriteAllText(statusPath, "FAILURE");
                        util.Write_SystemBkpRestrTrace("NtfsReader:UpdateForIncrementalBackup:FATDB does not exist:" + FAT_dbPath, Util.Operation.None);
                    }

                    if (File.Exists(FAT_dbPath))
                    {
                        // delete alternate data stream file and final file
                        if (!Util.DeleteFileEx(FAT_dbPath))
                        {
                            util.Write_SystemBkpRestrTrace("NtfsReader:UpdateForIncrementalBackup:FATDB exist even after final delete:" + FAT_dbPath, Util.Operation.None);
                        }
                    }
                    // Deletes the NTFS side database once both files have been zipped.
                    if (File.Exists(NTFS_dbPath))
                    {
                        // delete alternate data stream file and final file
                        if (!Util.DeleteFileEx(NTFS_dbPath))
                        {
                            util.Write_SystemBkpRestrTrace("NtfsReader:UpdateForIncrementalBackup:NTFSDB exist even after final delete:" + NTFS_dbPath, Util.Operation.None);
                        }
                    }
                }

                return;
            }
            catch (System.Exception ex)
            {
                // Written for every exception that reaches here, whichever half failed, followed
                // by FAILURE and a rethrow to Main.
                File.WriteAllText(statusPath + "_error.txt", "No bitmap data available for the drive:" + drive + ". Please run the ‘chkdsk’ command on logical drives (NTFS) to perform an incremental scan.");
                File.WriteAllText(statusPath, "FAILURE");
                util.Write_SystemBkpRestrTrace("NtfsReader:UpdateForIncrementalBackup :" + ex.Message.ToString(), Util.Operation.None);
                throw;
            }
            finally
            {
                util.Write_SystemBkpRestrTrace("***NtfsReader : Exiting UpdateForIncrementalBackup***", Util.Operation.None);

                if (objSysBkpRestr != null)
                    objSysBkpRestr.DisposeItems();

                if (!File.Exists(zipFilePath))
                {
                    util.Write_SystemBkpRestrTrace("UpdateForIncrementalBackup: NTFSReader-DB does not exist:" + zipFilePath, Util.Operation.None);
                }
            }
        }

        /// <summary>
        /// Extracts IDMetadata_db.dat from the archive into the main database's folder and replays
        /// the per-drive change lists into ACL records in one transaction. It then zips the updated
        /// database back and deletes the extracted copy. The change lists are every file in
        /// embDataPath + drive letter, one path per line.
        /// </summary>
        public static void UpdateOnlyACLintoDB(string ApplicationStartupPath, string dbPath, string embDataPath)
        {
            string dbParentPath = Path.GetDirectoryName(dbPath);

            if (!dbParentPath.EndsWith(@"\"))
                dbParentPath += @"\";

            util.Write_SystemBkpRestrTrace("NtfsReader : ***Entering UpdateOnlyACLintoDB***", Util.Operation.None);

            EntireMachineBackupProcessManager embManager = new EntireMachineBackupProcessManager();

            // extract ID metadata zip file 

            util.Write_SystemBkpRestrTrace("UpdateOnlyACLintoDB:EMBdbZipPath::" + zipFilePath, Util.Operation.None);

            if (File.Exists(dbPath))
            {
                util.Write_SystemBkpRestrTrace("Before unzipping - UpdateOnlyACLintoDB:EMBdbZipPath::" + dbPath, Util.Operation.None);
            }

            // First extraction. If the file then exists, it is deleted after a 10 ms pause and
            // extracted again, so the work starts from a copy just taken from the archive. Errors
            // in that delete and re-extract step are only logged.
            embManager.UnzipMainDB("IDMetadata_db.dat", zipFilePath, dbParentPath);

            try
            {
                if (File.Exists(dbPath))
                {
                    Thread.Sleep(10);
                    File.Delete(dbPath);
                    util.Write_SystemBkpRestrTrace("NtfsReader:UpdateOnlyACLintoDB Successfully deleted the mainDB for Testing", Util.Operation.None);
                    embManager.UnzipMainDB("IDMetadata_db.dat", zipFilePath, dbParentPath);
                }
            }
            catch (Exception ex)
            {
                util.Write_SystemBkpRestrTrace("NtfsReader:UpdateOnlyACLintoDB-Testing Exception in Deleting for Testing :" + ex.Message.ToString(), Util.Operation.None);
            }

            // Without an extracted database there is nothing to update, so FAILURE is written and
            // the method returns normally. Main keeps that FAILURE because the status file
            // changed.
            if (!File.Exists(dbPath))
            {
                File.WriteAllText(statusPath, "FAILURE");
                util.Write_SystemBkpRestrTrace("UpdateOnlyACLintoDB:UnzipMainDB::File does not exist" + dbPath, Util.Operation.None);
                return;

            }

            List<string> changedUSNFileList = new List<string>();

            SystemBackupACL objSysBkpRestr = null;

            Stopwatch stopWatch1 = new Stopwatch();
            try
            {
                stopWatch1.Start();
                // Opened with embDataPath as the second argument, unlike the empty string used for
                // side databases. All ACL additions below share the transaction that CommitAll
                // closes.
                objSysBkpRestr = SystemBackupACL.GetInstance(dbPath, embDataPath);
                objSysBkpRestr.BeginTransaction();

                foreach (KeyValuePair<string, string> kvp in driveList)
                {
                    if (!string.IsNullOrEmpty(kvp.Value))
                    {
                        Dictionary<string, string> dict = new Dictionary<string, string>();

                        string drive = kvp.Key;

                        // The folder is embDataPath and the drive letter joined with no separator
                        // inserted, e.g. "L:\logs\" + "C" gives "L:\logs\C". A missing folder
                        // makes EnumerateFiles throw, and the whole method fails with FAILURE.
                        foreach (string file in System.IO.Directory.EnumerateFiles(embDataPath + drive))
                        {
                            string inputLine = string.Empty;
                            using (StreamReader reader = new StreamReader(file))
                            {
                                while ((inputLine = reader.ReadLine()) != null)
                                {
                                    // A line may hold either form of a path. key is the line with
                                    // "C:\" replaced by the mapped value, and value is the
                                    // reverse. For example, with value "V\", the line "C:\a\b.txt"
                                    // gives key "V\a\b.txt" and value "C:\a\b.txt", unchanged
                                    // because "V\" doesn't occur in it.
                                    string key = inputLine.Replace(kvp.Key + @":\", kvp.Value);
                                    string value = inputLine.Replace(kvp.Value, kvp.Key + @":\");

                                    long objPreFileRef = 0;

                                    // IsDirectory is asked about the mapped form. Its
                                    // file-reference output is discarded; only the
                                    // directory-or-file choice is used.
                                    if (util.IsDirectory(key, false, out objPreFileRef))
                                    {
                                        objSysBkpRestr.AddAcl_directory(key, value, 1);
                                    }
                                    else
                                    {
                                        objSysBkpRestr.AddAcl_forfile(key, value, 1);
                                    }


                                }



                                reader.Close();

                            }

                        }
                    }

                    // trigger directly for root dirs

                    string root_path = kvp.Key + @":\";
                    // Sits outside the empty-value check, so every drive in driveList gets its
                    // root recorded, mapped value to "C:\", even when no change list was read.
                    objSysBkpRestr.AddAcl_directory(kvp.Value, root_path, 1);

                }

                // Commits every ACL addition at once, then disposes the instance so the database
                // can be zipped and deleted.
                objSysBkpRestr.CommitAll();
                objSysBkpRestr.DisposeItems();

                stopWatch1.Stop();
                util.Write_SystemBkpRestrTrace("UpdateOnlyACLintoDB:Time taken for adding acl while reading through usn files::" + stopWatch1.Elapsed.ToString(), Util.Operation.None);


                if (File.Exists(dbPath))
                {
                    util.Write_SystemBkpRestrTrace("UpdateOnlyACLintoDB:Zipping maindb EMBdbZipPath::" + dbPath, Util.Operation.None);
                    // Adds the updated main database to the archive. The local copy is then
                    // deleted after a 10 ms pause, and a failed delete is only logged.
                    embManager.DotNetZipFile(zipFilePath, dbPath);
                }

                try
                {
                    if (File.Exists(dbPath))
                    {
                        Thread.Sleep(10);
                        File.Delete(dbPath);
                        util.Write_SystemBkpRestrTrace("NtfsReader:UpdateOnlyACLintoDB Successfully deleted the mainDB in second delete call", Util.Operation.None);
                    }
                }
                catch (Exception ex)
                {
                    util.Write_SystemBkpRestrTrace("NtfsReader:UpdateOnlyACLintoDB Exception in Deleting :" + ex.Message.ToString(), Util.Operation.None);
                }
            }
            catch (System.Exception ex)
            {
                // Covers change-list reading, ACL insertion and zipping. It writes FAILURE and
                // rethrows, so Main records it too.
                File.WriteAllText(statusPath, "FAILURE");
                util.Write_SystemBkpRestrTrace("NtfsReader:UpdateOnlyACLintoDB :" + ex.Message.ToString(), Util.Operation.None);
                throw;
            }
            finally
            {
                util.Write_SystemBkpRestrTrace("NtfsReader : ***Exiting UpdateOnlyACLintoDB***", Util.Operation.None);

                if (objSysBkpRestr != null)
                    objSysBkpRestr.DisposeItems();

                if (!File.Exists(zipFilePath))
                {
                    util.Write_SystemBkpRestrTrace("UpdateOnlyACLintoDB: NTFSReader-DB does not exist:" + zipFilePath, Util.Operation.None);
                }
            }

        }

        /// <summary>
        /// Runs the same change-list replay as UpdateOnlyACLintoDB but without extracting, so the
        /// main database must already exist at dbPath. It also collects every drive-form path plus
        /// each drive's root. After the main database is zipped and deleted, it inserts those paths
        /// into dbPath + "_NTFS" through InsertRecordForNTFSInc_BitMap, then zips and deletes that
        /// file too.
        /// </summary>
        public static void UpdateOnlyACLintoDB_UpdateNTFS(string ApplicationStartupPath, string dbPath, string embDataPath)
        {
            string dbParentPath = Path.GetDirectoryName(dbPath);

            if (!dbParentPath.EndsWith(@"\"))
                dbParentPath += @"\";

            util.Write_SystemBkpRestrTrace("NtfsReader : ***Entering UpdateOnlyACLintoDB_UpdateNTFS***", Util.Operation.None);

            EntireMachineBackupProcessManager embManager = new EntireMachineBackupProcessManager();

            util.Write_SystemBkpRestrTrace("UpdateOnlyACLintoDB_UpdateNTFS:EMBdbZipPath::" + zipFilePath, Util.Operation.None);

            // A missing main database writes FAILURE and returns before any database is opened.
            if (!File.Exists(dbPath))
            {
                File.WriteAllText(statusPath, "FAILURE");
                util.Write_SystemBkpRestrTrace("UpdateOnlyACLintoDB_UpdateNTFS:MainDB::File does not exist" + dbPath, Util.Operation.None);
                return;

            }

            List<string> changedUSNFileList = new List<string>();

            SystemBackupACL objSysBkpRestr = null;

            Stopwatch stopWatch1 = new Stopwatch();
            try
            {
                stopWatch1.Start();
                objSysBkpRestr = SystemBackupACL.GetInstance(dbPath, embDataPath);
                objSysBkpRestr.BeginTransaction();

                foreach (KeyValuePair<string, string> kvp in driveList)
                {
                    if (!string.IsNullOrEmpty(kvp.Value))
                    {
                        Dictionary<string, string> dict = new Dictionary<string, string>();

                        string drive = kvp.Key;

                        foreach (string file in System.IO.Directory.EnumerateFiles(embDataPath + drive))
                        {
                            string inputLine = string.Empty;
                            using (StreamReader reader = new StreamReader(file))
                            {
                                while ((inputLine = reader.ReadLine()) != null)
                                {
                                    // value is the drive-letter form, and that form is what the
                                    // NTFS side database receives later. A path listed in several
                                    // files is collected each time and inserted once per
                                    // occurrence.
                                    string key = inputLine.Replace(kvp.Key + @":\", kvp.Value);
                                    string value = inputLine.Replace(kvp.Value, kvp.Key + @":\");
                                    //
                                    //for ntfs file adding
                                    changedUSNFileList.Add(value);

                                    long objPreFileRef = 0;

                                    if (util.IsDirectory(key, false, out objPreFileRef))
                                    {
                                        objSysBkpRestr.AddAcl_directory(key, value, 1);
                                    }
                                    else
                                    {
                                        objSysBkpRestr.AddAcl_forfile(key, value, 1);
                                    }


                                }
                                reader.Close();

                            }

                        }
                    }

                    // trigger directly for root dirs

                    string root_path = kvp.Key + @":\";
                    // Every drive's root is both recorded as an ACL directory entry and queued for
                    // the NTFS side database, whether or not its value is empty.
                    objSysBkpRestr.AddAcl_directory(kvp.Value, root_path, 1);
                    //
                    //for ntfs file adding
                    changedUSNFileList.Add(root_path);

                }

                objSysBkpRestr.CommitAll();
                objSysBkpRestr.DisposeItems();

                stopWatch1.Stop();
                util.Write_SystemBkpRestrTrace("UpdateOnlyACLintoDB_UpdateNTFS:Time taken for adding acl while reading through usn files::" + stopWatch1.Elapsed.ToString(), Util.Operation.None);


                if (File.Exists(dbPath))
                {
                    util.Write_SystemBkpRestrTrace("UpdateOnlyACLintoDB_UpdateNTFS:Zipping maindb EMBdbZipPath::" + dbPath, Util.Operation.None);
                    // The main database is zipped and deleted before the _NTFS file is opened, so
                    // a failure in the second phase leaves the ACL changes already in the archive.
                    embManager.DotNetZipFile(zipFilePath, dbPath);
                }
                try
                {
                    if (File.Exists(dbPath))
                    {
                        Thread.Sleep(10);
                        File.Delete(dbPath);
                        util.Write_SystemBkpRestrTrace("NtfsReader:UpdateOnlyACLintoDB_UpdateNTFS Successfully deleted the mainDB in second delete call", Util.Operation.None);
                    }
                }
                catch (Exception ex)
                {
                    util.Write_SystemBkpRestrTrace("NtfsReader:UpdateOnlyACLintoDB_UpdateNTFS Exception in Deleting :" + ex.Message.ToString(), Util.Operation.None);
                }

                stopWatch1.Restart();
                //
                // start ntfs update for all changed usnlist file
                //

                string NTFS_dbPath = dbPath + "_NTFS";

                // A missing _NTFS file throws instead of returning, so the finally block runs and
                // Main's catch writes FAILURE again.
                if (!File.Exists(NTFS_dbPath))
                {
                    File.WriteAllText(statusPath, "FAILURE");
                    util.Write_SystemBkpRestrTrace("UpdateOnlyACLintoDB_UpdateNTFS:NTFSDB::File does not exist" + NTFS_dbPath, Util.Operation.None);
                    throw new Exception("NTFSDB::File does not exist.");

                }
                // objSysBkpRestr is reused for the second database, and the finally block disposes
                // this one if anything below fails.
                objSysBkpRestr = SystemBackupACL.GetInstance(NTFS_dbPath, "");


                objSysBkpRestr.BeginTransaction();
                foreach (string changedFile in changedUSNFileList)
                {
                    // An empty line in a change list yields an empty value. It is skipped here,
                    // although it still went through the ACL calls above.
                    if (!string.IsNullOrEmpty(changedFile))
                        objSysBkpRestr.InsertRecordForNTFSInc_BitMap(changedFile);
                }


                objSysBkpRestr.CommitAll();
                objSysBkpRestr.DisposeItems();

                stopWatch1.Stop();

                util.Write_SystemBkpRestrTrace("NtfsReader:UpdateOnlyACLintoDB_UpdateNTFS::Adding Usn ChangedFile Directly To NTFS DB Took: " + stopWatch1.Elapsed.ToString(), Util.Operation.None);

                if (File.Exists(NTFS_dbPath))
                {
                    util.Write_SystemBkpRestrTrace("UpdateOnlyACLintoDB_UpdateNTFS:Zipping maindb EMBdbZipPath::" + NTFS_dbPath, Util.Operation.None);
                    // Adds the NTFS side database to the archive, then deletes it after a 10 ms
                    // pause. A failed delete is only logged.
                    embManager.DotNetZipFile(zipFilePath, NTFS_dbPath);
                }

                try
                {
                    if (File.Exists(NTFS_dbPath))
                    {
                        Thread.Sleep(10);
                        File.Delete(NTFS_dbPath);
                        util.Write_SystemBkpRestrTrace("NtfsReader:UpdateOnlyACLintoDB_UpdateNTFS Successfully deleted the mainDB in second delete call", Util.Operation.None);
                    }
                }
                catch (Exception ex)
                {
                    util.Write_SystemBkpRestrTrace("NtfsReader:UpdateOnlyACLintoDB_UpdateNTFS Exception in Deleting :" + ex.Message.ToString(), Util.Operation.None);
                }

            }
            catch (System.Exception ex)
            {
                File.WriteAllText(statusPath, "FAILURE");
                util.Write_SystemBkpRestrTrace("NtfsReader:UpdateOnlyACLintoDB_UpdateNTFS :" + ex.Message.ToString(), Util.Operation.None);
                throw;
            }
            finally
            {
                util.Write_SystemBkpRestrTrace("NtfsReader : ***Exiting UpdateOnlyACLintoDB_UpdateNTFS***", Util.Operation.None);

                if (objSysBkpRestr != null)
                    objSysBkpRestr.DisposeItems();

                if (!File.Exists(zipFilePath))
                {
                    util.Write_SystemBkpRestrTrace("UpdateOnlyACLintoDB_UpdateNTFS: NTFSReader-DB does not exist:" + zipFilePath, Util.Operation.None);
                }
            }

        }


        #region FAT

        /// <summary>
        /// Enumerates all the files and sub folders of the passed drive
        /// </summary>
        public static void EnumerateFATFiles(string drive, string orgDrive, string dbPath, string embDataPath, bool isUpdate = false)
        {
            // Expects drive as a bare letter and orgDrive as its mapped value. They become "E:\"
            // and orgDrive plus two backslash characters (the verbatim @"\\" is two characters),
            // e.g. "V" becomes "V\\". The root is recorded first, then the recursive walk runs,
            // all inside one transaction committed at the end. Exceptions are logged and rethrown.
            util.Write_SystemBkpRestrTrace("NtfsReader : Entering EnumerateFATFiles", Util.Operation.None);
            try
            {
                SystemBackupACL objSysBkpRestr = SystemBackupACL.GetInstance(dbPath, embDataPath);

                Console.WriteLine("Current Time: " + DateTime.Now.ToString("h:mm:ss tt").ToString());

                drive = drive + @":\";

                orgDrive = orgDrive + @"\\";

                // trigger directly for root dirs

                objSysBkpRestr.BeginTransaction();

                // The root directory is recorded before the walk, because EnumerateSubFolders
                // records only the entries beneath the path it is given.
                objSysBkpRestr.AddAcl_directory(orgDrive, drive, 1);


                EnumerateSubFolders(drive, orgDrive, objSysBkpRestr, isUpdate);

                objSysBkpRestr.CommitAll();
            }
            catch (System.Exception ex)
            {
                util.Write_SystemBkpRestrTrace("NtfsReader:EnumerateFATFiles :" + ex.Message.ToString(), Util.Operation.None);
                throw;
            }

            util.Write_SystemBkpRestrTrace("NtfsReader : Exiting EnumerateFATFiles", Util.Operation.None);
        }


        /// <summary>
        /// Depth-first walk of one directory. Each subdirectory other than "." and ".." is recorded
        /// with AddAcl_directory and recursed into unless IsDirectoryjunction says it is a
        /// junction, and each file is recorded with AddAcl_forfile. path is the real location and
        /// OriPath its mapped counterpart; both grow by one name per level.
        /// </summary>
        public static void EnumerateSubFolders(string path, string OriPath, SystemBackupACL sysACL, bool isUpdate)
        {

            WIN32_FIND_DATA lpFindFileData = new WIN32_FIND_DATA();
            int intFolderCount = 0, intFileCount = 0, aclEntryCnt = 0;
            string dirPath = null;

            // Builds the search pattern, e.g. "E:\" becomes "E:\*" and "E:\docs" becomes
            // "E:\docs\*".
            if (path.EndsWith("\\"))
            {
                dirPath = path + "*";
            }
            else
            {
                dirPath = path + "\\*";
            }

            try
            {
                IntPtr hFindFile = FindFirstFile(dirPath, ref lpFindFileData);

                // INVALID_HANDLE_VALUE means the directory couldn't be opened or listed, so it
                // contributes nothing and there is no handle to close.
                if (hFindFile == new IntPtr(-1))
                    return;

                string org_link = string.Empty;
                string orig_org_link = string.Empty;

                do
                {
                    // 0x0010 is FILE_ATTRIBUTE_DIRECTORY.
                    if ((lpFindFileData.dwFileAttributes & 0x0010) != 0)
                    {
                        intFolderCount++;
                        // Stripping the wildcard turns "E:\docs\*" into the prefix "E:\docs\".
                        // After the first entry no '*' remains, so repeating this on every entry
                        // changes nothing.
                        dirPath = dirPath.Replace("*", "");

                        // Skipping "." and ".." keeps the walk from revisiting the same or the
                        // parent directory.
                        if (!lpFindFileData.cFileName.Equals(".") && !lpFindFileData.cFileName.Equals(".."))
                        {
                            org_link = dirPath + lpFindFileData.cFileName;
                            orig_org_link = OriPath + @"\" + lpFindFileData.cFileName;
                            sysACL.AddAcl_directory(orig_org_link, org_link, 1);
                            aclEntryCnt++;
                            // Junctions are recorded like directories but not descended into,
                            // which keeps the walk from looping through reparse points.
                            if (!SystemBackupACL.IsDirectoryjunction(org_link))
                            {
                                // Each recursive call catches its own exceptions, so a failing
                                // subtree is logged and its siblings are still visited.
                                EnumerateSubFolders(org_link, orig_org_link, sysACL, isUpdate);

                            }
                        }

                    }
                    else
                    {
                        intFileCount++;
                        dirPath = dirPath.Replace("*", "");
                        org_link = dirPath + lpFindFileData.cFileName;
                        orig_org_link = OriPath + @"\" + lpFindFileData.cFileName;
                        // Files are recorded with the mapped path as key and the real path as
                        // value, the same order used for directories.
                        sysACL.AddAcl_forfile(orig_org_link, org_link, 1);
                        aclEntryCnt++;
                    }



                }
                while (FindNextFile(hFindFile, ref lpFindFileData));

                // Reached once FindNextFile returns false, i.e. when the entries are exhausted or
                // an error occurs.
                FindClose(hFindFile);

            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, and the caller's transaction carries on
                // with the entries already added.
                util.Write_SystemBkpRestrTrace("NtfsReader:EnumerateSubFolders :" + ex.Message.ToString(), Util.Operation.None);

            }


        }



        #endregion FAT



         #endregion Methods

    }
}
