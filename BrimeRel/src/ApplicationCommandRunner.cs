using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using IDComponent.BackupRestore;
using IDComponent.TCP;
using IDComponent.Utility;

namespace BrimeRel
{
    /// <summary>
    /// The service's job runner for the backup and restore requests that clients (the main app,
    /// the trays, remote management) send over TCP: the command line is the job's parameters as
    /// CommandBuilder wrote them; the job runs through the engine and its result goes back.
    /// </summary>
    class ApplicationCommandRunner
    {
        private readonly string APPPATH, EXEPATH;

        public ApplicationCommandRunner(string sAppPath, string sExePath)
        {
            APPPATH = sAppPath;
            EXEPATH = sExePath;
        }

        private static bool IsRestore(ApplicationCommands command)
        {
            return command == ApplicationCommands.START_RESTORE || command == ApplicationCommands.START || command == ApplicationCommands.RestoreFromLocation
                || command == ApplicationCommands.VM_START_RESTORE || command == ApplicationCommands.VMBrowse;
        }

        /// <summary>
        /// Backup: the items listed in the set file (sBksetFile) go up. Restore: the server paths
        /// listed in sBksetFile come back under sDestination. Result true means the job failed.
        /// Sets of the disk image, entire machine and system state screens go to AdvMonitor's image jobs,
        /// SQL, Hyper-V, VMware, Exchange database and Office 365 sets to its jobs for them; such a job without a
        /// destination (online) makes its backup in IDTEMP\&lt;set type&gt; and that folder goes up.
        /// </summary>
        public BackupRestoreResult Run(string sProfile, ApplicationCommand command)
        {
            GlobalType.StructParams sp = CommandBuilder.Parse(command.CommandLine);
            string sUser = string.IsNullOrEmpty(sp.sUsername) ? command.UserName : sp.sUsername;
            bool bRestore = IsRestore(command.Command);
            string sOp = bRestore ? "Restore" : "Backup";
            Util objUtil = new Util(APPPATH, EXEPATH, sProfile);
            BackupSetType? setType = objUtil.GetBackupsetType(sp.sBksetName ?? string.Empty, sUser);
            bool bImage = setType == BackupSetType.DiskImage || setType == BackupSetType.IDMachineBkset || setType == BackupSetType.SystemState;
            // Exchange sets of the database tab; the brick-level (mailbox) sets have no backup job
            bool bExchange = setType == BackupSetType.Exchange && (sp.sBksetName ?? string.Empty).StartsWith(Constants.EXCH_BKPSET);
            bool bServer = bImage || !bRestore && (setType == BackupSetType.SQL || setType == BackupSetType.HyperV || setType == BackupSetType.VMware || setType == BackupSetType.Office365 || bExchange);
            // an online server backup (no destination) is made in a folder of its own, emptied first, then uploaded below
            string sMade = bServer && !bRestore && string.IsNullOrEmpty(sp.sDestination) ? Util.FixPath(APPPATH.TrimEnd('\\', '/') + "\\IDTEMP\\" + setType + "\\") : null;
            if (sMade != null && Directory.Exists(sMade))
                Directory.Delete(sMade, true);
            if (sMade != null)
                Directory.CreateDirectory(sp.sDestination = sMade);
            if (bServer)
            {
                AdvMonitor objAdv = new AdvMonitor(APPPATH, EXEPATH);
                BackupRestoreResult job = bImage ? objAdv.RunImageJob(sUser, sp, setType.Value, bRestore, sMade != null) : setType == BackupSetType.SQL ? objAdv.RunSQLJob(sUser, sp)
                    : setType == BackupSetType.HyperV ? objAdv.RunHyperVJob(sUser, sp) : bExchange ? objAdv.RunExchangeJob(sUser, sp)
                    : setType == BackupSetType.Office365 ? objAdv.RunOffice365Job(sUser, sp) : objAdv.RunVMwareJob(sUser, sp);
                if (sMade == null || job != null && job.Result)
                    return job;
                sp.sDestination = string.Empty;
            }
            string sSetFile = Util.FixPath(sp.sBksetFile ?? string.Empty);
            if (sMade == null && !File.Exists(sSetFile))
                return new BackupRestoreResult(true, "Set file not found: " + sp.sBksetFile, sp.sSessionFile, sOp, false, false, sUser, false) { BackupSetName = sp.sBksetName };

            string[] arrLines = sMade != null ? new[] { sMade } : File.ReadAllLines(sSetFile, DetectEncoding(sSetFile)).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            string[] arrItems = bRestore ? arrLines.Select(RestoreItemPath).ToArray() : arrLines;
            string sPassword = sp.sPassword;
            if (string.IsNullOrEmpty(sPassword))
                objUtil.ReadEvsEncPswdPvtKey(sUser, false, ref sPassword, ref sp.sPvtKey);
            // An AI assistant's backup goes to the assistant's folder ("AI/<name>") that the client names
            // as destination, where its restore screen lists it; such a backup, or a restore from
            // there, is reported as an AI operation: the assistant's screens wait for that result.
            bool bAI = objUtil.CheckIfAiItemsChecked(bRestore ? arrItems.ToList() : new List<string> { sp.sDestination ?? string.Empty }) != string.Empty;
            EVSOperations objEvs = new EVSOperations(APPPATH, EXEPATH, sp.bRsync);
            GlobalType.OperationTypes op = new GlobalType.OperationTypes();
            objEvs.InitializeOpStruct(bRestore ? "restore" : "backup", ref op);
            string sFilesFrom = sOp + "_TCP_FilesFrom.txt";
            // The client's temp folder and output file (the engine output its log is written from), else the service's own.
            string sTempName = string.IsNullOrEmpty(sp.sCLUTempPath) ? "IDTEMP" : sp.sCLUTempPath;
            string sOutput = string.IsNullOrEmpty(sp.sOutputFile) ? "OutputFile_" + sOp + "_TCP.txt" : sp.sOutputFile;
            // The job stops when "3" is written to the terminate file the client named (in the app folder), as the clients' stop does.
            string sTermFile = string.IsNullOrEmpty(sp.sCLUCloseFile) ? sOp.ToLowerInvariant() + "_term_" + sUser + ".txt" : sp.sCLUCloseFile;
            objUtil.WriteintoUTF8file(APPPATH, sTermFile, "0", true);
            string sTermPath = Util.FixPath(APPPATH.TrimEnd('\\', '/') + "\\" + sTermFile);
            // A restore to the original location brings each item back to its own path; version "0" is the current one.
            string sDestination = bRestore && sp.org_loc_restore ? "/" : sp.sDestination;
            EVSAPIParameters objParams = new EVSAPIParameters();
            objParams.IntialiseEVSAPIParameters(new EVSGlobals(), op, new GlobalType.SearchMethods { Trash = bRestore && sp.isTrashRestore }, new GlobalType.RenameDetail(),
                sUser, sPassword, sTermPath, sFilesFrom, "/", sOutput, "ErrorFile_" + sOp + "_TCP.txt", string.Empty,
                sOp + "_TCP_Args.txt", bRestore || bAI ? sDestination : "/", sTempName, string.Empty, sp.sRestoreVersion == "0" ? string.Empty : sp.sRestoreVersion ?? string.Empty, string.Empty, 1, false,
                100, true, DateTime.Now.ToString("yyyyMMddHHmmss"), APPPATH, sOp, false, sp.sPortNum ?? string.Empty, sp.sBksetName ?? string.Empty, false,
                string.Empty, string.Empty, 0, false, sProfile, false, false,
                false, false, false, string.Empty, false, false, false);
            objUtil.Write_Trace("[TCP " + command.Command + "]: " + sOp + " of " + (sp.sBksetName ?? sSetFile) + " for " + sUser + " from " + command.Source);

            int nFiles;
            long nBytes;
            if (bRestore)
                RestoreTotals(objEvs, objParams, arrLines, out nFiles, out nBytes);
            else
                EngineProgress.Totals(arrItems, out nFiles, out nBytes);
            EngineProgress objProgress = new EngineProgress(sUser, sp.sBksetName, bRestore, bRestore ? OpType.RestoreBrivedor : OpType.BkpBriveDor, nFiles, nBytes);
            objEvs.AuthListOutputReceived += objProgress.OnRecord;
            string sJobKey = sUser + "|" + sOp;
            runningTermFiles[sJobKey] = sTermPath;
            bool bOk;
            string sErrors;
            try
            {
                if (bRestore)
                {
                    string sTemp = Util.FixPath(APPPATH.TrimEnd('\\', '/') + "\\" + sTempName);
                    Directory.CreateDirectory(sTemp);
                    File.WriteAllLines(Path.Combine(sTemp, sFilesFrom), arrItems.Select(i => i.Replace('\\', '/').TrimStart('/')), new UTF8Encoding(false));
                    Directory.CreateDirectory(Util.FixPath(sDestination ?? string.Empty));
                    bOk = objEvs.EVS_API_EXECUTE(objParams, false);
                    sErrors = objParams.sErrors;
                }
                else
                {
                    Backup objBackup = new Backup();
                    bOk = objBackup.StartBackup(objEvs, objParams, arrItems);
                    sErrors = objBackup.sErrors;
                }
            }
            finally
            {
                string sRemoved;
                runningTermFiles.TryRemove(sJobKey, out sRemoved);
            }
            objUtil.Write_Trace("[TCP " + command.Command + "]: " + sOp + (bOk ? " completed" : " failed: " + sErrors));
            return new BackupRestoreResult(!bOk, bOk ? string.Empty : sErrors, sp.sSessionFile, sOp, false, false, sUser, bAI) { BackupSetName = sp.sBksetName };
        }

        /// <summary>Terminate files of the running jobs, by "user|Backup" or "user|Restore".</summary>
        private static readonly ConcurrentDictionary<string, string> runningTermFiles = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The restore screens list a file as "path:size:wlib:time" (the trash as "path:size") and a folder
        /// by its path: the engine gets the path.
        /// </summary>
        private static string RestoreItemPath(string sLine)
        {
            Match m = Regex.Match(sLine, "^(.+?)((:[^:/\\\\]*){1,3})$");
            return m.Success && Regex.IsMatch(m.Groups[2].Value, "^:\\d+") ? m.Groups[1].Value : sLine;
        }

        private static long RestoreItemSize(string sLine)
        {
            string sPath = RestoreItemPath(sLine);
            long nSize;
            return sPath.Length < sLine.Length && long.TryParse(sLine.Substring(sPath.Length + 1).Split(':')[0], out nSize) ? nSize : 0;
        }

        /// <summary>
        /// Files and bytes of a restore's items, as EngineProgress.Totals counts a backup's: a file line carries its
        /// size; a folder (its path alone) holds the files and bytes that the engine's folder size call reports for it
        /// in the account (the restore's own parameters, given the folder size operation and the folder).
        /// </summary>
        private static void RestoreTotals(EVSOperations objEvs, EVSAPIParameters objParams, string[] arrLines, out int nFiles, out long nBytes)
        {
            nFiles = 0;
            nBytes = 0;
            GlobalType.OperationTypes opRestore = objParams.strucOptType;
            string sSource = objParams.sSourcePath;
            objEvs.InitializeOpStruct("getfoldersize", ref objParams.strucOptType);
            int nItemFiles = 0;
            long nItemBytes = 0;
            EVSOperations.AuthListOutputHandler onSize = sRecord =>
            {
                if (Util.GetAttributeValue(" op=\"", sRecord) != "foldersize")
                    return;
                long.TryParse(Util.GetAttributeValue(" size=\"", sRecord), out nItemBytes);
                int.TryParse(Util.GetAttributeValue(" files_count=\"", sRecord), out nItemFiles);
            };
            objEvs.AuthListOutputReceived += onSize;
            foreach (string sLine in arrLines)
            {
                nItemFiles = 1;
                nItemBytes = RestoreItemSize(sLine);
                objParams.sSourcePath = RestoreItemPath(sLine);
                if (objParams.sSourcePath == sLine)
                    objEvs.EVS_API_EXECUTE(objParams, false);
                nFiles += nItemFiles;
                nBytes += nItemBytes;
            }
            objEvs.AuthListOutputReceived -= onSize;
            objParams.strucOptType = opRestore;
            objParams.sSourcePath = sSource;
        }

        /// <summary>
        /// The clients' pause and stop of a running job, as the service hands their messages on: a
        /// PauseCommand (main app, trays) or the tray's UPDATE_SCH_PAUSESTATUS pauses ("1") or resumes
        /// ("0") the user's transfers, and the pause goes back to the clients; a BkpRestStopCommand
        /// with "1" writes "3" to the terminate file of the user's running backup or restore.
        /// </summary>
        internal void OnClientRequest(object sender, TCPMessage message)
        {
            PauseCommand pause = message as PauseCommand;
            TCPCommand command = message as TCPCommand;
            BkpRestStopCommand stop = message as BkpRestStopCommand;
            if (pause != null && pause.Pausetype != PauseType.PC_Sync_Pause)
            {
                EVSOperations.SetPaused(pause.UserName, pause.Contents == "1");
                IDComponent.TCPIP.Instance.SendMessage(new PauseCommand(pause.Pausetype, pause.UserName, pause.Contents));
            }
            else if (command != null && command.Command == Commands.UPDATE_SCH_PAUSESTATUS)
            {
                string sUser = string.Empty;
                Util objUtil = new Util(APPPATH, EXEPATH);
                objUtil.ReadUserProfile(APPPATH + "IBCOMMON\\", objUtil.IBWINIDRIVEINI, objUtil.ELMERAIDRIVE, "UserName", ref sUser);
                EVSOperations.SetPaused(sUser.Trim(), command.Contents == "1");
            }
            else if (stop != null && stop.Contents == "1")
            {
                string sTermPath;
                if (runningTermFiles.TryGetValue(stop.UserName + "|" + (stop.IsBackup ? "Backup" : "Restore"), out sTermPath))
                    File.WriteAllText(sTermPath, "3");
            }
        }

        /// <summary>Unicode when the file starts with its byte-order mark (restore lists of remote management), else UTF-8.</summary>
        private static Encoding DetectEncoding(string sFile)
        {
            byte[] bom = new byte[2];
            using (FileStream fs = File.OpenRead(sFile))
                fs.Read(bom, 0, 2);
            return bom[0] == 0xFF && bom[1] == 0xFE ? Encoding.Unicode : Encoding.UTF8;
        }
    }
}
