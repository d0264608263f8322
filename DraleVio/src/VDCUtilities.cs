/*
 * Static helpers that locate the program's data, log and module folders, read text files, tidy
 * folder paths, adjust NTFS folder permissions, create dump subfolders and check free disk space.
 * GetLocalPath reads the first line of a path file beside the assembly through FileReadLineAll,
 * which builds its open path with FormatDirPath, and falls back to GetAppDataPath when nothing is
 * read. CheckFolderPermission hands off to GrantFolderPermissions when the current user lacks
 * write rights, while SetFolderPermission commits one rule for the Users group and then calls
 * SetAcl to rework it. The class holds no mutable state, only constants. Most methods catch
 * exceptions and return a fallback value instead of throwing.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Runtime.InteropServices;
using System.Reflection;

namespace DraleVio
{
    public static class VDCUtilities
    {
        /// <summary>
        /// Used only as the size of a placeholder array in FormatDirPath, which the Split result
        /// replaces.
        /// </summary>
        const int MAX_PATH_LEN = 2048;
        /// <summary>
        /// Name of the file beside the assembly whose first line, if present and non-empty, becomes
        /// the path returned by GetLocalPath.
        /// </summary>
        const string IBLocalAppPathFName = "IBLocalAppPathFName.txt";
        /// <summary>
        /// Folder name appended under the common application data folder by GetAppDataPath.
        /// </summary>
        const string StrPortable = "ElmeRa";
        /// <summary>
        /// The leading backslash is trimmed off before this is combined with a base path in
        /// CreateSplitDumpDirectory.
        /// </summary>
        public const string SplitMoveFolder = @"\SplitDumpEsxi";

        /// <summary>
        /// Called with a null module handle in GetModuleName, which makes it report the path of the
        /// running process's executable rather than of this assembly.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern uint GetModuleFileName(IntPtr hModule,
          System.Text.StringBuilder lpFilename, int nSize);

        /// <summary>
        /// This function uses to get the canonical APP_Data
        /// </summary>
        /// <returns></returns>
        public static string GetAppDataPath()
        {
            // Result always ends with a backslash, so callers can append a file name directly.
            string sPath = "";
            string sAppDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            try
            {
                // Windows versions with major number 6 or higher (Vista onward) use the
                // machine-wide application data folder plus the portable folder name; older
                // versions fall back to the assembly's own folder.
                if (Environment.OSVersion.Version.Major > 5)
                {
                    sPath = (Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\");
                    sPath = sPath + StrPortable + "\\";
                }
                else
                {
                    sPath = sAppDirectory + "\\";
                }
                return sPath;
            }
            catch
            {
                // If reading the special folder throws, the assembly folder is used, just as on
                // old Windows versions.
                return sAppDirectory + "\\";
            }
        }

        /// <summary>
        /// This function get the OEM or normal Dir path
        /// </summary>
        /// <returns></returns>
        public static string GetLocalPath()
        {
            string sAppPath = string.Empty;
            try
            {
                // The override file is looked for in the folder of the executing assembly, not the
                // current directory.
                string _iBLocalFInfo = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // Reads only the first line as ASCII; a missing file returns false and an empty
                // file leaves sAppPath empty, and both cases lead to the fallback below.
                if (!VDCUtilities.FileReadLineAll(_iBLocalFInfo, "\\" + VDCUtilities.IBLocalAppPathFName,
                                            true, Encoding.ASCII, 0, ref sAppPath))
                {
                    sAppPath = string.Empty;
                }
                if (string.IsNullOrEmpty(sAppPath))
                {
                    // Unlike the override line, this fallback always ends with a backslash.
                    sAppPath = VDCUtilities.GetAppDataPath();
                }
            }
            catch (Exception)
            {
                // Any exception yields an empty string rather than the fallback path.
                sAppPath = string.Empty;
            }
            return sAppPath;
        }

        /// <summary>
        /// Find the first file that matches the given pattern in the specified directory..
        /// </summary>
        /// <param name="path">Directory to search.</param>
        /// <param name="searchPattern">Pattern to look for.</param>
        /// <returns>The first file that matches the given pattern in the specified directory, 
        ///or <c>String.Empty</c> if no file was found.</returns>
        public static string FindFirstFile(string path, string searchPattern)
        {
            string[] files;
            try
            {
                // Only the top folder is searched, and "first" means the first entry in the order
                // Directory.GetFiles returns them; a missing folder or bad pattern throws here and
                // becomes an empty result.
                files = Directory.GetFiles(path, searchPattern, SearchOption.TopDirectoryOnly);
            }
            catch (Exception)
            {
                return String.Empty;
            }
            return files.Length != 0 ? files[0] : String.Empty;
        }
        
        /// <summary>
        /// Get Substring based on delimiter
        /// </summary>
        /// <param name="completeText"></param>
        /// <param name="delimiter"></param>
        /// <param name="splitPosition"></param>
        /// <returns></returns>
        public static string GetSubStringByDelimiter(string completeText, string delimiter, ulong splitPosition)
        {
            string subString = "";
            // Segments are counted from 1; a splitPosition of 0 asks for the text after the last
            // delimiter.
            ulong seqCount = 1;
            try
            {
                int delimitPos;
                // Each pass cuts off the leading segment, so for "a,b,c" with "," the segments "a"
                // and "b" are seen with seqCount 1 and 2, and "c" remains when the loop ends with
                // seqCount 3.
                while ((delimitPos = completeText.IndexOf(delimiter)) != -1)
                {
                    String subText = completeText.Substring(0, delimitPos);
                    if (seqCount == splitPosition)
                    {
                        return subText;
                    }
                    completeText = completeText.Substring(delimitPos + delimiter.Length);
                    seqCount++;
                }
                // After the loop completeText is the last segment, so "a,b,c" with position 3 or 0
                // returns "c", while position 5 falls through to the empty string.
                if (splitPosition == 0 || splitPosition == seqCount)
                {
                    return completeText;
                }
            }
            catch (Exception)
            {
            }
            // Also reached when completeText or delimiter is null, since the thrown exception is
            // caught above.
            return subString;
        }

        /// <summary>
        /// Returns true once the file was opened and read, even if it was empty, in which case
        /// sFileData keeps its incoming value. With bReadLine and nNoofLines above zero, that many
        /// lines are each appended with a newline to whatever sFileData already held; a zero or
        /// negative count replaces it with the first line only; without bReadLine the whole file
        /// replaces it.
        /// </summary>
        public static bool FileReadLineAll(string sFolderPath, string sFilePath, bool bReadLine, System.Text.Encoding EncMode, int nNoofLines, ref string sFileData)
        {
            StreamReader strReader = null;
            FileStream fileStream = null;
            try
            {
                // The existence check uses the plain concatenation, while the open below builds
                // the path through FormatDirPath and trims it.
                if (sFolderPath + sFilePath != "")
                {
                    if (File.Exists(sFolderPath + sFilePath))
                    {
                        // FileShare.ReadWrite lets the file be read while another process has it
                        // open for writing.
                        fileStream = File.Open((VDCUtilities.FormatDirPath(sFolderPath) + sFilePath).Trim(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        if (fileStream != null)
                        {
                            strReader = new StreamReader(fileStream, EncMode);

                            if (!strReader.EndOfStream)
                            {
                                if (bReadLine)
                                {
                                    if (nNoofLines > 0)
                                    {
                                        for (int nLine = 1; nLine <= nNoofLines; nLine++)
                                        {
                                            // Once past the end ReadLine yields null, which
                                            // concatenates as empty, so extra requested lines add
                                            // bare newlines.
                                            sFileData += strReader.ReadLine() + Environment.NewLine;
                                        }
                                    }
                                    else
                                    {
                                        sFileData = strReader.ReadLine();
                                    }
                                }
                                else
                                {
                                    sFileData = strReader.ReadToEnd();
                                }
                            }
                            strReader.Close();
                            strReader.Dispose();
                            fileStream.Close();
                            fileStream.Dispose();
                            return true;
                        }
                    }
                }
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream.Dispose();
                }
                // Reached when the combined path is empty or the file does not exist.
                return false;
            }
            catch
            {
                // On an exception both the reader and the stream are closed if they were created,
                // and false is returned.
                if (strReader != null)
                {
                    strReader.Close();
                    strReader.Dispose();
                }
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream.Dispose();
                }
                return false;
            }
        }

        /// <summary>
        /// Collapses repeated backslashes and guarantees one trailing backslash; returns an empty
        /// string if anything throws, including a null input.
        /// </summary>
        public static string FormatDirPath(string sFolderPath)
        {
            try
            {
                string sFPath = "";
                string[] arr = new string[MAX_PATH_LEN];
                // Only a double backslash after position 0 triggers the rebuild, so a path that
                // merely starts with two backslashes is kept as given.
                if (sFolderPath.IndexOf("\\\\") > 0)
                {
                    // The two-character string becomes an array of two backslash characters, so
                    // Split breaks at every single backslash, and runs of them produce empty
                    // pieces.
                    arr = sFolderPath.Split("\\\\".ToCharArray());
                    if (arr.Length > 1)
                    {
                        for (int iCount = 0; iCount < arr.Length; iCount++)
                        {
                            // Empty and blank pieces are dropped and the rest rejoined with one
                            // backslash each, so C:\a\\b becomes C:\a\b\.
                            if (arr[iCount].Trim() != "" && arr[iCount].Trim() != "\\")
                            {
                                sFPath += arr[iCount].Trim();
                                sFPath += "\\";
                            }
                        }
                    }
                    else
                        sFPath = sFolderPath;
                }
                else
                    sFPath = sFolderPath;
                // A path that skipped the rebuild still gets a trailing backslash here, so C:\dir
                // becomes C:\dir\.
                if (!sFPath.EndsWith("\\"))
                    sFPath += "\\";
                return sFPath;
            }
            catch
            {
                return "";
            }
        }

        public static string FormatDateTime()
        {
            // Produces year, month and day run together, a space, then hours, minutes and seconds
            // with colons and a four-digit millisecond part, so 7 ms prints as 0007; each part
            // reads DateTime.Now separately.
            return string.Format("{0:D4}{1:D2}{2:D2} {3:D2}:{4:D2}:{5:D2}.{6:D4}",
                                             DateTime.Now.Year,
                                             DateTime.Now.Month,
                                             DateTime.Now.Day,
                                             DateTime.Now.Hour,
                                             DateTime.Now.Minute,
                                             DateTime.Now.Second,
                                             DateTime.Now.Millisecond);
        }


        /// <summary>
        /// Rewrites the Users group's Modify rights on the folder as two entries: one applying to
        /// the folder itself only, and one inherit-only entry passed to subfolders and files. The
        /// changed security is written back only after both modifications report success; either
        /// failure returns false before anything is saved.
        /// </summary>
        private static bool SetAcl(String destinationDirectory)
        {
            try
            {
                FileSystemRights Rights = 0;
                Rights = FileSystemRights.Modify;
                FileSystemAccessRule AccessRule = new FileSystemAccessRule("Users",
                    Rights, InheritanceFlags.None, PropagationFlags.NoPropagateInherit, AccessControlType.Allow);
                DirectoryInfo Directory = new DirectoryInfo(destinationDirectory);
                DirectorySecurity Security = Directory.GetAccessControl(AccessControlSections.Access);
                bool Result = false;
                // Set replaces any existing Allow rules for Users with this folder-only rule.
                Security.ModifyAccessRule(AccessControlModification.Set, AccessRule, out Result);
                if (!Result)
                {
                    return false;
                }
                InheritanceFlags iFlags = InheritanceFlags.None;
                iFlags = InheritanceFlags.ObjectInherit;
                // The final value combines container and object inheritance, so both subfolders
                // and files inherit the second rule.
                iFlags = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;
                // Add Access rule for the inheritance
                AccessRule = new FileSystemAccessRule("Users", Rights,
                    iFlags, PropagationFlags.InheritOnly, AccessControlType.Allow);
                Result = false;
                // Add merges this inherit-only rule alongside the one just set, rather than
                // replacing it.
                Security.ModifyAccessRule(AccessControlModification.Add, AccessRule, out Result);
                if (!Result)
                {
                    return false;
                }
                Directory.SetAccessControl(Security);
            }
            catch (Exception)
            {
            }
            return true;

        }
        /// <summary>
        /// Grants Users Modify rights that inherit to subfolders and files and commits that first,
        /// then calls SetAcl to restate the rule as separate folder and inheritance entries. Every
        /// failure, including SetAcl returning false, is silently ignored.
        /// </summary>
        public static void SetFolderPermission(string destinationDirectory)
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(destinationDirectory);
                DirectorySecurity dirSecurity = di.GetAccessControl();
                WindowsIdentity Current = WindowsIdentity.GetCurrent();
                // Add Access rule for the inheritance
                FileSystemAccessRule AccessRule = new FileSystemAccessRule("Users", FileSystemRights.Modify,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None, AccessControlType.Allow);
                dirSecurity.AddAccessRule(AccessRule);
                di.SetAccessControl(dirSecurity);
                SetAcl(destinationDirectory);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// This function uses to check the folder permission
        /// </summary>
        /// <param name="DestinationDir"></param>
        /// <returns></returns>
        public static ErrorCodes CheckFolderPermission(string DestinationDir)
        {
            if (!Directory.Exists(DestinationDir))
            {
                Console.WriteLine("Folder does not exist.");
                return ErrorCodes.InvalidPath;
            }
            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(DestinationDir);
                // Both explicit and inherited rules are read, with identities resolved to account
                // names so they can be compared with the current user's name.
                AuthorizationRuleCollection acl = dirInfo.GetAccessControl()
                    .GetAccessRules(true, true, typeof(NTAccount));
                WindowsIdentity currentUser = WindowsIdentity.GetCurrent();
                bool isWritable = false;
                foreach (FileSystemAccessRule rule in acl)
                {
                    // Only rules naming the current user's own account count, compared ignoring
                    // case; rights held only through group membership do not, and Deny rules are
                    // not examined.
                    if (rule.IdentityReference.Value.Equals(currentUser.Name, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Either the full Modify bit set or the full FullControl bit set is
                        // enough; partial rights such as Write alone are not.
                        if ((rule.FileSystemRights & FileSystemRights.Modify) == FileSystemRights.Modify ||
                            (rule.FileSystemRights & FileSystemRights.FullControl) == FileSystemRights.FullControl)
                        {
                            isWritable = true;
                            break;
                        }
                    }
                }
                if (!isWritable)
                {
                    Console.WriteLine("Permission not granted. Attempting to set permissions...");
                    // Writing the ACL may itself fail if the user lacks rights to change
                    // permissions, in which case InvalidAccess comes back from
                    // GrantFolderPermissions.
                    return GrantFolderPermissions(DestinationDir);
                }
                else
                {
                    Console.WriteLine("You already have the required permissions.");
                    return ErrorCodes.Success;
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                Console.WriteLine($"Access denied: {ex.Message}");
                return ErrorCodes.InvalidAccess;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"An error occurred: {ex.Message}");
                return ErrorCodes.InvalidAccess;
            }
        }

        /// <summary>
        /// This function uses to grant folder permission
        /// </summary>
        /// <param name="folderPath"></param>
        /// <returns></returns>
        public static ErrorCodes GrantFolderPermissions(string folderPath)
        {
            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(folderPath);
                DirectorySecurity security = dirInfo.GetAccessControl();
                // Add a new rule granting full control
                FileSystemAccessRule accessRule = new FileSystemAccessRule(
                    WindowsIdentity.GetCurrent().Name,
                    FileSystemRights.FullControl,
                    AccessControlType.Allow);
                security.AddAccessRule(accessRule);
                dirInfo.SetAccessControl(security);

                Console.WriteLine("Permissions successfully granted.");
                return ErrorCodes.Success;
            }
            catch (UnauthorizedAccessException ex)
            {
                Console.WriteLine($"Failed to set permissions: {ex.Message}");
                return ErrorCodes.InvalidAccess;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"An error occurred: {ex.Message}");
                return ErrorCodes.InvalidAccess;
            }
        }

        /// <summary>
        /// This function uses to create the split dump directory
        /// </summary>
        /// <param name="localDumpPath"></param>
        /// <returns></returns>
        public static bool CreateSplitDumpDirectory(string localDumpPath)
        {
            try
            {
                string moveFolder = string.Empty;
                // Path.Combine discards the first argument when the second is rooted, so the
                // leading backslash of SplitMoveFolder must be trimmed for the folder to land
                // under localDumpPath.
                moveFolder = Path.Combine(localDumpPath, VDCUtilities.SplitMoveFolder.Trim().TrimStart('\\'));
                if (!Directory.Exists(moveFolder))
                {
                    // CreateDirectory also creates any missing parent folders of localDumpPath.
                    Directory.CreateDirectory(moveFolder);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// This function uses to create converted disk dump directory
        /// </summary>
        /// <param name="localDumpPath"></param>
        /// <param name="ConvertedDiskPath"></param>
        /// <returns></returns>
        public static bool CreateConvertedDiskDumpDirectory(string localDumpPath, ref string ConvertedDiskPath)
        {
            try
            {
                string convertedFolder = string.Empty;
                // The subfolder name is used exactly as spelled here; other code looking for this
                // folder must match it.
                convertedFolder = Path.Combine(localDumpPath, "CovertedDiskDump");
                if (!Directory.Exists(convertedFolder))
                {
                    Directory.CreateDirectory(convertedFolder);
                }
                ConvertedDiskPath = convertedFolder;
                return true;
            }
            catch (Exception)
            {
                // On failure the caller still receives a usable path, the base dump folder itself,
                // alongside the false result.
                ConvertedDiskPath = localDumpPath;
                return false;
            }
        }

        /// <summary>
        /// This function uses to convert Vmdk to disk
        /// </summary>
        /// <param name="vmdkFilePath"></param>
        /// <param name="Destination"></param>
        /// <param name="targetFormat"></param>
        /// <returns></returns>
        public static bool ConvertVmdkToDisk(string vmdkFilePath, string Destination, DiskFormat targetFormat)
        {
            // A missing source file returns false before any stream is opened.
            if (!File.Exists(vmdkFilePath))
            {
                Console.WriteLine("VMDK file does not exist.");
                return false;
            }
            // The file is opened read-only with the default share mode, and the using block closes
            // it on every return path.
            using (FileStream vmdkStream = new FileStream(vmdkFilePath, FileMode.Open, FileAccess.Read))
            {
                switch (targetFormat)
                {
                    case DiskFormat.VhdFixed:
                        return true;
                    case DiskFormat.VhdDynamic:
                        return true;
                    case DiskFormat.VhdxDynamic:
                        return true;
                    default:
                        Console.WriteLine("Unsupported disk format.");
                        break;
                }
                return false;
            }
        }

        /// <summary>
        /// Given the backupSize(in bytes) & Destination Path
        /// This function checks if the backupSize is a Allowed size to Dump the content to Destination Path
        /// </summary>
        /// <param name="destinationPath"></param>
        /// <param name="backupSizeBytes"></param>
        /// <returns></returns>
        public static SpaceCheckResult IsBackupSizeAllowed(string destinationPath, long backupSizeBytes)
        {
            // Returns InvalidPath when the path has no drive root, the drive is not ready, or any
            // exception occurs.
            try
            {
                // Only the root of destinationPath is used, so the check is per drive; a relative
                // path gives an empty root and DriveInfo throws, which lands in the catch below.
                DriveInfo drive = new DriveInfo(Path.GetPathRoot(destinationPath));
                if (!drive.IsReady)
                {
                    Console.WriteLine("The drive is not ready.");
                    return SpaceCheckResult.InvalidPath;
                }
                // AvailableFreeSpace is the space usable by the current user, which can be less
                // than the drive's total free space when quotas apply.
                long availableSpace = drive.AvailableFreeSpace;
                // A backup exactly the size of the free space counts as fitting.
                if (backupSizeBytes <= availableSpace)
                {
                    Console.WriteLine("There is enough space for the backup.");
                    return SpaceCheckResult.SpaceAvailable;
                }
                else
                {
                    Console.WriteLine("There is not enough space for the backup.");
                    return SpaceCheckResult.NoSpaceAvailable;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                return SpaceCheckResult.InvalidPath;
            }
        }

        /// <summary>
        /// This function uses to get the size in KB,MB,GB,TB
        /// </summary>
        /// <param name="size"></param>
        /// <param name="unit"></param>
        /// <returns></returns>
        public static long ConvertSizeToBytes(double size, string unit)
        {
            // Units are binary multiples matched ignoring case, so 1.5 with "MB" gives 1.5 ×
            // 1048576 = 1572864; any other unit treats size as bytes, and the cast drops any
            // fraction. A null unit throws here.
            switch (unit.ToLower())
            {
                case "kb":
                    return (long)(size * 1024);
                case "mb":
                    return (long)(size * 1024 * 1024);
                case "gb":
                    return (long)(size * 1024 * 1024 * 1024);
                case "tb":
                    return (long)(size * 1024 * 1024 * 1024 * 1024);
                default:
                    return (long)size;
            }
        }

        /// <summary>
        /// This function is used to get log file location
        /// </summary>
        /// <returns></returns>
        public static string GetLogFileLocation()
        {
            try
            {
                string systemPath = string.Empty;
                // Unlike GetAppDataPath, the result has no trailing separator, and the folder is
                // not created here.
                systemPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BriveDor", "IBCOMMON");
                return systemPath;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// This function is used to get DLL path
        /// </summary>
        /// <returns></returns>
        public static string GetDLLPath()
        {
            // CodeBase is a file URI; the builder's Path has forward slashes and a leading slash
            // before the drive letter, with percent-escapes such as %20 decoded by
            // UnescapeDataString. The result includes the file name.
            UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            return Uri.UnescapeDataString(uri.Path);
        }
        
        /// <summary>
        /// This function is used to get the module file path
        /// </summary>
        /// <returns></returns>
        public static string GetModuleName()
        {
            string iModuleFileLoc = string.Empty;
            System.Text.StringBuilder sb = new System.Text.StringBuilder(1024);
            try
            {
                // A zero return means the call failed; the relative path "\config" is returned
                // instead of a folder.
                if (GetModuleFileName(IntPtr.Zero, sb, 1024) == 0)
                {
                    return "\\config";
                }
                // Only the folder of the executable is returned, not its file name; a path longer
                // than the 1024-character buffer comes back cut short.
                iModuleFileLoc = Path.GetDirectoryName(sb.ToString());
                return iModuleFileLoc;
            }
            catch (Exception)
            {
                return iModuleFileLoc;
            }
        }
    }
}
