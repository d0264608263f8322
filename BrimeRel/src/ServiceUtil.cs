using System;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.Linq;
using System.IO;
using System.Security.Principal;


namespace BrimeRel
{
    /// <summary>
    /// ServiceUtil.
    /// </summary>
    public class ServiceUtil
    {
        /// <summary>
        /// Values start at 1 and run in order so each name matches the numeric class
        /// GetTokenInformation expects; adding or reordering members shifts every value after it.
        /// </summary>
        private enum TOKEN_INFORMATION_CLASS
        {
            /// <summary>
            /// The buffer receives a TOKEN_USER structure that contains the user account of the token.
            /// </summary>
            TokenUser = 1,

            /// <summary>
            /// The buffer receives a TOKEN_GROUPS structure that contains the group accounts associated with the token.
            /// </summary>
            TokenGroups,

            /// <summary>
            /// The buffer receives a TOKEN_PRIVILEGES structure that contains the privileges of the token.
            /// </summary>
            TokenPrivileges,

            /// <summary>
            /// The buffer receives a TOKEN_OWNER structure that contains the default owner security identifier (SID) for newly created objects.
            /// </summary>
            TokenOwner,

            /// <summary>
            /// The buffer receives a TOKEN_PRIMARY_GROUP structure that contains the default primary group SID for newly created objects.
            /// </summary>
            TokenPrimaryGroup,

            /// <summary>
            /// The buffer receives a TOKEN_DEFAULT_DACL structure that contains the default DACL for newly created objects.
            /// </summary>
            TokenDefaultDacl,

            /// <summary>
            /// The buffer receives a TOKEN_SOURCE structure that contains the source of the token. 
            /// TOKEN_QUERY_SOURCE access is needed to retrieve this information.
            /// </summary>
            TokenSource,

            /// <summary>
            /// The buffer receives a TOKEN_TYPE value that indicates whether the token is a primary or impersonation token.
            /// </summary>
            TokenType,

            /// <summary>
            /// The buffer receives a SECURITY_IMPERSONATION_LEVEL value that indicates the impersonation level of the token. 
            /// If the access token is not an impersonation token, the function fails.
            /// </summary>
            TokenImpersonationLevel,

            /// <summary>
            /// The buffer receives a TOKEN_STATISTICS structure that contains various token statistics.
            /// </summary>
            TokenStatistics,

            /// <summary>
            /// The buffer receives a TOKEN_GROUPS structure that contains the list of restricting SIDs in a restricted token.
            /// </summary>
            TokenRestrictedSids,

            /// <summary>
            /// The buffer receives a DWORD value that indicates the Terminal Services session identifier that is associated with 
            /// the token. If the token is associated with the terminal server client session, the session identifier is nonzero.
            /// Windows XP: If the token is associated with the terminal server console session, the session identifier is zero. 
            /// In a non-terminal server installation, if the token is associated with the console, the session identifier is 
            /// also zero.
            /// Windows Server 2003: If the token is associated with the terminal server console session, the session identifier 
            /// is nonzero. In a non-terminal server installation, the session identifier is zero.
            /// </summary>
            TokenSessionId,

            /// <summary>
            /// The buffer receives a TOKEN_GROUPS_AND_PRIVILEGES structure that contains the user SID, the group accounts, 
            /// the restricted SIDs, and the authentication ID associated with the token.
            /// </summary>
            TokenGroupsAndPrivileges,

            /// <summary>
            /// Reserved.
            /// </summary>
            TokenSessionReference,

            /// <summary>
            /// The buffer receives a DWORD value that is nonzero if the token includes the SANDBOX_INERT flag.
            /// </summary>
            TokenSandBoxInert,

            /// <summary>
            /// Reserved. This value is not supported.
            /// </summary>
            TokenAuditPolicy,

            /// <summary>
            /// The buffer receives a TOKEN_ORIGIN value.
            /// If the token resulted from a logon that used explicit credentials, such as by using the 
            /// LogonUser function, the TOKEN_ORIGIN structure will contain the ID of the logon session that 
            /// created the token.
            /// If the token resulted from network authentication, such as a call to AcceptSecurityContext 
            /// or a call to LogonUser with dwLogonType set to LOGON32_LOGON_NETWORK or 
            /// LOGON32_LOGON_NETWORK_CLEARTEXT, then the TokenOrigin member will receive an origin ID that 
            /// uniquely identifies the Local Security Authority (LSA) instance that created it.
            /// If the token resulted from a terminal server client logon or a call to the LogonUser function
            /// with dwLogonType set to LOGON32_LOGON_INTERACTIVE, then the TokenOrigin member will be 
            /// an empty structure.
            /// If the token was created through the efs recovery mechanism, the TokenOrigin member will receive
            /// ORIGIN_SECURITY.
            /// </summary>
            TokenOrigin,

            TokenElevationType,

            TokenLinkedToken,

            TokenElevation,

            TokenHasRestrictions,

            TokenAccessInformation,

            TokenVirtualizationAllowed,

            TokenVirtualizationEnabled,

            TokenIntegrityLevel,

            TokenUIAccess,

            TokenMandatoryPolicy,

            TokenLogonSid,

            MaxTokenInfoClass
        }

        /// <summary>
        /// Buffer size for GetModuleFileName in characters; a longer path is cut off at this
        /// length.
        /// </summary>
        const int MAX_PATH_LEN = 1024;

        private string IBLOCAL_PATH_FILE_NAME = string.Empty;
        /// <summary>
        /// Never assigned here, so RegisterEventSource gets an empty source name unless set
        /// elsewhere.
        /// </summary>
        private string SERVICE_NAME = string.Empty;

        /// <summary>
        /// ServiceUtil.
        /// </summary>
        public ServiceUtil()
        {
            IBLOCAL_PATH_FILE_NAME = IDComponent.AppResource.ResourceDictionary.Resources.GetResource(IDComponent.AppResource.CResourceKey.IBLocalAppPathFName);
        }

        #region Account_Imports

        /// <summary>
        /// Gets the token information.
        /// </summary>
        /// <param name="TokenHandle">The token handle.</param>
        /// <param name="TokenInformationClass">The information class.</param>
        /// <param name="TokenInformation">The buffer.</param>
        /// <param name="TokenInformationLength">The buffer length.</param>
        /// <param name="ReturnLength">The required length.</param>
        /// <returns>
        /// response
        /// </returns>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr TokenHandle, TOKEN_INFORMATION_CLASS TokenInformationClass, IntPtr TokenInformation, uint TokenInformationLength, out uint ReturnLength);
        #endregion
        #region MyRegion
        /// <summary>
        /// Registers the event source. This function typically to Event Log.
        /// </summary>
        /// <param name="machineName">Name of the machine.</param>
        /// <param name="sourceName">Name of the source.</param>
        /// <returns>
        /// response
        /// </returns>
        [DllImport("Advapi32.dll", SetLastError = true)]
        public static extern IntPtr RegisterEventSource(string machineName, string sourceName);

        /// <summary>
        /// Reports the event. This function typically to Event Log.
        /// </summary>
        /// <param name="hHandle">The h handle.</param>
        /// <param name="wType">Type of the w.</param>
        /// <param name="wCategory">The w category.</param>
        /// <param name="dwEventID">The dw event ID.</param>
        /// <param name="sid">The sid.</param>
        /// <param name="wNumStrings">The w num strings.</param>
        /// <param name="dwDataSize">Size of the dw data.</param>
        /// <param name="lpStrings">The lp strings.</param>
        /// <param name="lpRawData">The lp raw data.</param>
        /// <returns>
        /// response
        /// </returns>
        [DllImport("Advapi32.dll", SetLastError = true)]
        public static extern int ReportEvent(
          IntPtr hHandle,
          UInt16 wType,
          UInt16 wCategory,
          UInt32 dwEventID,
          IntPtr sid,
          UInt16 wNumStrings,
          UInt32 dwDataSize,
          string[] lpStrings,
          byte[] lpRawData);

        /// <summary>
        /// Deregister Event Source. This function typically to Event Log.
        /// </summary>
        /// <param name="handle">The handle.</param>
        /// <returns> response</returns>
        [DllImport("Advapi32.dll", SetLastError = true)]
        public static extern int DeregisterEventSource(IntPtr handle);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint GetModuleFileName([In]IntPtr hModule, [Out]System.Text.StringBuilder lpFilename, [In] [MarshalAs(UnmanagedType.U4)] int nSize);
        #endregion

        /// <summary>
        /// FileReadLineAll.
        /// </summary>
        /// <param name="sFolderPath"></param>
        /// <param name="sFilePath"></param>
        /// <param name="bReadLine"></param>
        /// <param name="EncMode"></param>
        /// <param name="sFileData"></param>
        /// <returns></returns>
        private bool FileReadLineAll(string sFolderPath, string sFilePath, Boolean bReadLine, System.Text.Encoding EncMode, ref string sFileData)
        {
            System.IO.StreamReader openfile = null;
            FileStream fs = null;
            try
            {
                // Folder and file names are joined without a separator, so sFolderPath must
                // already end in a backslash.
                if ((sFolderPath + sFilePath) != "" && File.Exists(sFolderPath + sFilePath))
                {
                    fs = System.IO.File.Open(sFolderPath + sFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    if (fs != null)
                    {
                        openfile = new System.IO.StreamReader(fs, EncMode);
                        // On an empty file sFileData keeps its incoming value and the method still
                        // returns true.
                        if (!openfile.EndOfStream)
                        {
                            // When bReadLine is true only the first line is returned; otherwise
                            // the whole file.
                            if (bReadLine)
                            {
                                sFileData = openfile.ReadLine();
                            }
                            else
                            {
                                sFileData = openfile.ReadToEnd();
                            }
                        }
                        openfile.Close();
                        openfile.Dispose();
                        fs.Close();
                        fs.Dispose();
                        return true;
                    }
                }
                // Reached when the file is missing or the combined path is empty; returns false
                // with sFileData unchanged.
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                }
                return false;
            }
            catch (Exception)
            {
                if (openfile != null)
                {
                    openfile.Close();
                    openfile.Dispose();
                }
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                }
                return false;
            }
        }

        /// <summary>
        /// GetWindowModuleFileName.
        /// </summary>
        /// <returns></returns>
        public string GetWindowModuleFileName()
        {
            // The buffer is pre-filled with MAX_PATH_LEN nulls so its length covers the capacity
            // passed to the native call.
            System.Text.StringBuilder path = new System.Text.StringBuilder(MAX_PATH_LEN);
            path.Append('\0', MAX_PATH_LEN);
            try
            {
                // IntPtr.Zero asks for the path of the running process's own executable.
                GetModuleFileName(IntPtr.Zero, path, path.Capacity);
                // The text may keep trailing null characters; callers search it with LastIndexOf
                // and do not trim them.
                return path.ToString();
            }
            catch (Exception)
            {
                // Where the native call is missing (not Windows), the service's own assembly
                // gives the path, in the backslash form the callers cut.
                return typeof(ServiceUtil).Assembly.Location.Replace('/', '\\');
            }

        }

        /// <summary>
        /// GetLocalandAppDataPath.
        /// </summary>
        /// <param name="strLocalPath"></param>
        /// <param name="strExePath"></param>
        public void GetLocalandAppDataPath(ref string strLocalPath, ref string strExePath)
        {
            string sFileData = string.Empty;
            try
            {
                string sFsName = GetWindowModuleFileName();
                // Cuts the file name, keeping the folder; for "C:\App\svc.exe" the result is
                // "C:\App".
                if (sFsName.LastIndexOf("\\") > 0)
                    strExePath = sFsName.Substring(0, sFsName.LastIndexOf("\\"));
                // The trailing backslash is needed because FileReadLineAll joins folder and file
                // name directly.
                if (!strExePath.EndsWith("\\"))
                    strExePath = strExePath + "\\";
                // The local data path is read as Unicode text from a file next to the executable;
                // a missing file leaves strLocalPath unchanged.
                FileReadLineAll(strExePath, IBLOCAL_PATH_FILE_NAME, false, System.Text.Encoding.Unicode, ref sFileData);

                if (!string.IsNullOrEmpty(sFileData))
                    strLocalPath = sFileData;
                // Guarantees a trailing backslash so callers can append folder names directly.
                if (!string.IsNullOrEmpty(strLocalPath) && !strLocalPath.EndsWith("\\"))
                    strLocalPath = strLocalPath + "\\";
                if (!string.IsNullOrEmpty(strExePath) && !strExePath.EndsWith("\\"))
                    strExePath = strExePath + "\\";
            }
            catch (Exception)
            {
                // Any failure clears both paths, so callers must handle empty strings.
                strLocalPath = "";
                strExePath = "";
            }
        }

        /// <summary>
        /// WriteEntryToEventLog.
        /// </summary>
        /// <param name="msg"></param>
        public void WriteEntryToEventLog(string msg)
        {
            IntPtr eventSourceHandle;
            // Registered before the try so the finally can always deregister the handle.
            eventSourceHandle = RegisterEventSource(null, SERVICE_NAME);
            try
            {
                uint dwLength = 0;

                IntPtr pTkn = System.Security.Principal.WindowsIdentity.GetCurrent().Token;

                // This first call passes a zero-length buffer only to learn the needed size in
                // dwLength; success here is unexpected and treated as an error.
                if (ServiceUtil.GetTokenInformation(pTkn, ServiceUtil.TOKEN_INFORMATION_CLASS.TokenUser, IntPtr.Zero, dwLength, out dwLength))
                {
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                }

                // The user token data fills this buffer but is not passed to ReportEvent, which is
                // sent a null SID.
                IntPtr tuPtr = Marshal.AllocHGlobal((int)dwLength);

                try
                {
                    if (!ServiceUtil.GetTokenInformation(pTkn, ServiceUtil.TOKEN_INFORMATION_CLASS.TokenUser, tuPtr, dwLength, out dwLength))
                    {
                        throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                    }

                    string[] Msg = new string[1] { msg };

                    // 0x0004 is the information event type; one string, no category, event ID 0
                    // and no raw data.
                    if (ReportEvent(eventSourceHandle, 0x0004, 0, 0, IntPtr.Zero, 1, 0, Msg, null) == 0)
                    {
                        throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Freed even when GetTokenInformation or ReportEvent fails.
                    Marshal.FreeHGlobal(tuPtr);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                DeregisterEventSource(eventSourceHandle);
            }
        }



    }
}
