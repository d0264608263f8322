/*
 * Picks the COM DLL folder for the architecture the settings call for, and either lists its DLLs
 * or removes the folder of the other architecture. Resolve returns the *.dll files found directly
 * in the chosen folder, or an empty list when that folder is absent. CleanupObsoleteFolders
 * deletes the opposite folder recursively and only logs a failure. Both go through the same two
 * helpers, so they always agree on which side is kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CloudDriveUtility.Configuration;

namespace CloudDriveUtility.Services
{
    // The sync engine's COM DLLs sit per architecture under Sync\ShellExtension\<32bit|64bit>;
    // the architecture in use follows the OS and the VC++ runtimes installed, as for the dependency files.
    public class ComDllRegistrationResolver
    {
        private readonly ProgramFilesPathResolver _pathResolver;

        public ComDllRegistrationResolver(ProgramFilesPathResolver pathResolver)
        {
            _pathResolver = pathResolver;
        }

        public List<string> Resolve(AppSettings settings)
        {
            var folder = GetComDllFolder(GetArchitectureFolder(settings));
            var dlls = new List<string>();

            if (Directory.Exists(folder))
            {
                dlls.AddRange(Directory.GetFiles(folder, "*.dll"));
            }

            return dlls;
        }

        public void CleanupObsoleteFolders(AppSettings settings)
        {
            var obsoleteArchitecture = GetArchitectureFolder(settings) == "64bit" ? "32bit" : "64bit";
            var obsoleteFolder = GetComDllFolder(obsoleteArchitecture);

            try
            {
                if (Directory.Exists(obsoleteFolder))
                {
                    Directory.Delete(obsoleteFolder, true);
                    Log.WriteErrorLog("Removed obsolete COM DLL folder [" + obsoleteFolder + "]");
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Obsolete COM DLL folder cleanup failed [" + obsoleteFolder + "][" + ex.Message + "]");
            }
        }

        private static string GetArchitectureFolder(AppSettings settings)
        {
            // Yields 64bit on a 64-bit OS unless the 32-bit runtime is installed without the
            // 64-bit one. For example, Is64BitOs true with only Vc32Installed gives 32bit, while
            // both runtimes give 64bit.
            return settings.Is64BitOs && !(settings.Vc32Installed && !settings.Vc64Installed) ? "64bit" : "32bit";
        }

        private string GetComDllFolder(string architectureFolder)
        {
            return Path.Combine(_pathResolver.ProgramFilesx86(), "BriveDorWindows", "Sync", "ShellExtension", architectureFolder);
        }
    }
}
