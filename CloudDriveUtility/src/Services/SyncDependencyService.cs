/*
 * Copies the sync executable and its native DLLs from an architecture-specific staging folder into
 * the sync install folder, and checks COM registration for the DLLs a resolver selects. Both paths
 * are built on the folder from ProgramFilesPathResolver. The copied file list and the COM DLL list
 * both depend on the OS and VC++ runtime flags in the shared AppSettings, so those flags should be
 * current before either method runs.
 */
using System.IO;
using CloudDriveUtility.Configuration;

namespace CloudDriveUtility.Services
{
    public class SyncDependencyService
    {
        private readonly AppSettings _settings;
        private readonly FileCopyService _fileCopyService;
        private readonly ProgramFilesPathResolver _pathResolver;
        private readonly ComRegistrationService _comService;
        private readonly ComDllRegistrationResolver _comDllResolver;
        private readonly SyncDependencyFileResolver _dependencyFileResolver;

        public SyncDependencyService(
            AppSettings settings,
            FileCopyService fileCopyService,
            ProgramFilesPathResolver pathResolver,
            ComRegistrationService comService,
            ComDllRegistrationResolver comDllResolver,
            SyncDependencyFileResolver dependencyFileResolver)
        {
            _settings = settings;
            _fileCopyService = fileCopyService;
            _pathResolver = pathResolver;
            _comService = comService;
            _comDllResolver = comDllResolver;
            _dependencyFileResolver = dependencyFileResolver;
        }

        /// <summary>
        /// The same architectureFolder picks both the source subfolder and the file list. For
        /// example, 64bit copies five files from Syncexe_latest\64bit up into Sync, each
        /// overwriting any existing copy.
        /// </summary>
        public void CopyDependencies(string architectureFolder)
        {
            var sourceDirectory = GetDependencySourceDirectory(architectureFolder);
            var destinationDirectory = GetSyncDestinationDirectory();

            var fileNames = _dependencyFileResolver.Resolve(_settings, architectureFolder);

            Log.WriteErrorLog(
                "Copying " + architectureFolder + " dependencies from [" + sourceDirectory + "] to [" + destinationDirectory + "]. FileCount=[" + fileNames.Length + "]");

            foreach (var fileName in fileNames)
            {
                _fileCopyService.CopyWithOverwrite(
                    Path.Combine(sourceDirectory, fileName),
                    Path.Combine(destinationDirectory, fileName));
            }
        }

        /// <summary>
        /// Obsolete-folder cleanup runs on every call, before resolution, even when no DLL ends up
        /// being registered.
        /// </summary>
        public void CheckComDllRegistration()
        {
            _comDllResolver.CleanupObsoleteFolders(_settings);

            var comDlls = _comDllResolver.Resolve(_settings);

            if (comDlls.Count == 0)
            {
                Log.WriteErrorLog("No COM DLLs Present to register");
                return;
            }

            Log.WriteErrorLog(
                "Checking COM registration for " + comDlls.Count + " DLL(s) based on OS/VC++ state.");

            var alreadyRegistered = 0;
            var freshlyRegistered = 0;
            var failed = 0;
            var skipped = 0;

            foreach (var dll in comDlls)
            {
                // Missing files are counted as skipped and never reach EnsureRegistered, so they
                // show up only in the skipped total of the summary.
                if (!File.Exists(dll))
                {
                    Log.WriteErrorLog("COM DLL not found, skipping registration [" + dll + "]");
                    skipped++;
                    continue;
                }

                switch (_comService.EnsureRegistered(dll))
                {
                    case ComRegistrationStatus.AlreadyRegistered:
                        alreadyRegistered++;
                        break;
                    case ComRegistrationStatus.FreshlyRegistered:
                        freshlyRegistered++;
                        break;
                    case ComRegistrationStatus.Failed:
                        failed++;
                        break;
                }
            }

            Log.WriteErrorLog(
                "COM registration summary. Already registered=[" + alreadyRegistered + "] Freshly registered=[" + freshlyRegistered + "] Failed=[" + failed + "] Skipped=[" + skipped + "]");
        }

        /// <summary>
        /// The destination is the parent of the staging folder that GetDependencySourceDirectory
        /// builds.
        /// </summary>
        private string GetSyncDestinationDirectory()
        {
            return Path.Combine(_pathResolver.ProgramFilesx86(), "BriveDorWindows", "Sync");
        }

        private string GetDependencySourceDirectory(string architectureFolder)
        {
            return Path.Combine(
                _pathResolver.ProgramFilesx86(),
                "BriveDorWindows",
                "Sync",
                "Syncexe_latest",
                architectureFolder);
        }
    }
}
