/*
 * Works out which network servers already have stored credentials and checks access to them. It
 * also lists the disk shares a server offers. GetValidatedServersFromFile reads a credentials file
 * in the common app-data folder and turns the server roots it finds into lists.
 * AddToVaildatedServers reads that file again, then either copies the matching credentials into
 * usrNme, paswrd and driveType, or tries a net-use check through Util and caches the path it
 * resolves. EnumNetShares calls the Windows NetShareEnum API at level 1 and walks the native
 * buffer it gets back. The constructor removes a leftover MapTrmn.txt marker file, if there is
 * one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using IDComponent.AppResource;
using IDComponent.Utility;
using System.IO;

namespace IxteZo.DiskImage
{
    public class NetworkFilepathModel
    {
        // constant for the NetAPI call to specify that we want as much
        // data as can be gathered when doing the NetShareEnum call.
        private const uint MAX_PREFERRED_LENGTH = 0xFFFFFFFF;

        // value that indicates success when returned
        // from the NetBios functions we're calling
        private const int NERR_Success = 0;

        //All the class variables
        string APPDATA_PATH = "";
        string EXEPATH = "";
        Util objUtil;
        string IBCOMMON = string.Empty;
        /// <summary>
        /// These three properties are filled from the stored entry that AddToVaildatedServers
        /// matches. The net-use check reads the same values.
        /// </summary>
        public string usrNme
        {
            get;
            set;
        }
        public string driveType
        {
            get;
            set;
        }
        public string paswrd
        {
            get;
            set;
        }

        /// <summary>
        /// Server roots in the form \\host, with duplicates kept out. It is filled only from the
        /// credentials file.
        /// </summary>
        public List<string> validatedServers = new List<string>();
        /// <summary>
        /// One entry per matching line of the credentials file. Entries are appended on every read
        /// and not deduplicated, so the lookup loops take the first match.
        /// </summary>
        public List<validatedServersStruct> vserverStructCollection = new List<validatedServersStruct>();
        public struct validatedServersStruct
        {
            public string UNC;
            public string userName;
            public string password;
            public string drive;

            public validatedServersStruct(string path, string user, string pwd, string drv)
            {
                //defining a constructor
                this.UNC = path;
                this.userName = user;
                this.password = pwd;
                this.drive = drv;
            }
        }

        public List<string> NewUNCList = new List<string>();      //to store unc list for a local advanced file selection page
        /// <summary>
        /// The key is the server name as passed to AddToVaildatedServers, and the value is the path
        /// the net-use check resolved. A later call with the same key skips the check.
        /// </summary>
        public Dictionary<string, string > allUNCPaths = new Dictionary<string, string>();      //to store unc list for a local advanced file selection page
        //constructor
        public NetworkFilepathModel(string sLocalPath,string sFilePathName,string profilename)
        {
            // The three arguments go straight to a Util that this object keeps, used for file
            // reads, net-use checks and tracing.
            objUtil = new Util(sLocalPath, sFilePathName,profilename);
            APPDATA_PATH = sLocalPath;
            EXEPATH = sFilePathName;
            // Paths are built by plain string concatenation with no separator added between
            // APPDATA_PATH and IBCOMMON.
            IBCOMMON = ResourceDictionary.Resources.GetResource("IBCOMMON");
            if (File.Exists(APPDATA_PATH + IBCOMMON + @"\MapTrmn.txt"))                 //delete the mapping terminated file if already exists
            {
                SecureFile.Delete(APPDATA_PATH + IBCOMMON + @"\MapTrmn.txt");
            }
        }



        /// <summary>
        /// Returns true when usable credentials or a verified path were found for serverName. If
        /// the exact name is not among the known roots, a case-insensitive match on the host part
        /// only copies the stored credentials and returns true, without contacting the server. If
        /// the name is a known root, its credentials are copied. For a non-IP path, the cached path
        /// is then used, or CheckNetUseCommand is run. IP paths in that branch, failed checks and
        /// any exception all give false.
        /// </summary>
        public bool AddToVaildatedServers(string sTempUserName,string serverName, bool isIpPath)
        {
            try
            {
                string strReadFromFile = string.Empty,validatedServerUsername = string.Empty, validatedServerPassword = string.Empty;
                string currentProfile = Util.CurrentUser(Util.GetLocalPath());
                string strFilePathName = APPDATA_PATH + IBCOMMON + @"\UNCIMDet.txt";
                // The file is read again on every call, so the lists pick up entries added since
                // the last read.
                GetValidatedServersFromFile(sTempUserName, ref validatedServerUsername, ref validatedServerPassword, ref strReadFromFile, currentProfile, strFilePathName);


                // test for validating server with existing unm and pwd
                if (!validatedServers.Contains(serverName))
                {
                    bool HasCredentials = false;
                    foreach (validatedServersStruct eachStruct in vserverStructCollection)
                    {
                        // The stored UNC is cut down to its host part. For example, "\\fs01\share"
                        // becomes "fs01\share", then "fs01", then "\\fs01", which is compared with
                        // serverName ignoring case.
                        string toCompareUNC = eachStruct.UNC.Substring(2);
                        if (toCompareUNC.Contains(@"\"))
                        {
                            toCompareUNC = toCompareUNC.Substring(0, toCompareUNC.IndexOf((@"\")));
                        }
                        toCompareUNC = @"\\" + toCompareUNC;
                        if (toCompareUNC.ToLower() == serverName.ToLower())
                        {
                            this.usrNme = eachStruct.userName;
                            this.paswrd = eachStruct.password;
                            this.driveType = eachStruct.drive;
                            HasCredentials = true;
                            return true;
                        }
                    }
                    return false;
                }
                else
                {
                    foreach (validatedServersStruct eachStruct in vserverStructCollection)
                    {
                        if (eachStruct.UNC == serverName)
                        {
                            this.usrNme = eachStruct.userName;
                            this.paswrd = eachStruct.password;
                            this.driveType = eachStruct.drive;
                            break;
                        }
                    }
                    List<string> errorCode = new List<string>();
                    string newpathUNC = string.Empty;
                    if (!isIpPath)
                    {
                        bool answer = false;
                        string key = serverName;
                        // A path found earlier for the same key is reused, and only its cache
                        // entry counts as success.
                        if (allUNCPaths.ContainsKey(key))
                        {
                            allUNCPaths.TryGetValue(key, out newpathUNC);
                            answer = true;
                        }
                        else
                        {
                            // The check runs with the credentials copied just above. If no stored
                            // entry matched exactly, these are whatever values a previous call
                            // left.
                            answer = objUtil.CheckNetUseCommand(serverName, this.usrNme, this.paswrd, ref errorCode, ref newpathUNC, "", false);
                        }
                        if (answer) // For validation of UNC AND CREDENTIALS
                        {
                            // The resolved path is passed to the shared Util and kept in both
                            // lists so later pages and calls can find it.
                            objUtil.newPathUNC = newpathUNC;
                            string value = newpathUNC;
                            if (!NewUNCList.Contains(value))
                            {
                                NewUNCList.Add(value);
                            }
                            if (!allUNCPaths.ContainsKey(key))
                                allUNCPaths.Add(key, value);
                            objUtil.Write_UITrace(("Connected to the server: " + serverName));
                            serverName = newpathUNC;
                            return true;
                        }
                        return false;

                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }


        /// <summary>
        /// Only lines that contain "drive" are parsed, each as a single XML element, and only
        /// entries whose drive attribute is "*" are used. The unc value is cut to \\host as in
        /// AddToVaildatedServers. The stored password goes through Util.DecryptPwd before it is
        /// kept. A line missing one of the attributes makes GetAttribute return null and Trim
        /// throw, and the catch in AddToVaildatedServers turns that into false. The ref outputs end
        /// up with the last matching entry's values.
        /// </summary>
        private void GetValidatedServersFromFile(string sTempUserName, ref string validatedServerUsername, ref string validatedServerPassword, ref string strReadFromFile, string currentProfile, string strFilePathName)
        {
            //file containing  the UNC paths and the credentials with which they have been already mapped
            if (System.IO.File.Exists(strFilePathName))
            {
                objUtil.Read_File(APPDATA_PATH + IBCOMMON + @"\", "UNCIMDet.txt", ref strReadFromFile);
                foreach (string str in strReadFromFile.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (str.Contains("drive"))
                    {
                        System.Xml.XmlReader reader = System.Xml.XmlReader.Create(new StringReader(str));
                        // The single Read moves onto the element so its attributes can be read.
                        reader.Read();
                        if (reader.GetAttribute("drive").Trim() == "*")
                        {
                            string toCompareUNC = reader.GetAttribute("unc").Trim();
                            toCompareUNC = toCompareUNC.Substring(2);
                            if (toCompareUNC.Contains(@"\"))
                            {
                                toCompareUNC = toCompareUNC.Substring(0, toCompareUNC.IndexOf((@"\")));
                            }
                            toCompareUNC = @"\\" + toCompareUNC;
                            validatedServerUsername = reader.GetAttribute("username").Trim();
                            validatedServerPassword = reader.GetAttribute("password").Trim();
                            #region To perform fixed time encryption pwd from  unciimdet file
                            validatedServerPassword = Util.DecryptPwd(validatedServerPassword); //Need to decrypt the stored pwd 
                            #endregion 
                            if (!validatedServers.Contains(toCompareUNC))
                            {
                                validatedServers.Add(toCompareUNC);
                            }
                            // The entry keeps the host root, not the full stored path, and is
                            // tagged with the drive value "Network".
                            validatedServersStruct entry = new validatedServersStruct(toCompareUNC, validatedServerUsername, validatedServerPassword, "Network");
                            vserverStructCollection.Add(entry);
                        }
                    }
                }
            }
        }

        //This struct is used to get info about a share
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHARE_INFO_1
        {
            /// <summary>
            /// The field order and Unicode layout must match the native level-1 share record,
            /// because Marshal.PtrToStructure copies each buffer entry into this layout.
            /// </summary>
            public string shi1_netname;
            //string format - name of the share
            //if lowest two bits of field 'shi1_type' are zero -> disk drive
            public uint shi1_type;
            public string shi1_remark;
            //string format - comment depicting share

            //constructor
            public SHARE_INFO_1(string sharename, uint sharetype, string remark)
            {
                shi1_netname = sharename;
                shi1_type = sharetype;
                shi1_remark = remark;
            }

            /// <summary>
            /// Returns the share name alone, so a list of these shows just the names.
            /// </summary>
            public override string ToString()
            {
                return shi1_netname;
            }
        }

        /// <summary>
        /// Frees the buffer that NetShareEnum allocated for its results.
        /// </summary>
        [DllImport("Netapi32.dll", SetLastError = true)]
        static extern int NetApiBufferFree(IntPtr Buffer);

        /// <summary>
        /// Level 1 asks for an array of SHARE_INFO_1 records. The count of records returned comes
        /// back in entriesread.
        /// </summary>
        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode)]
        static extern int NetShareEnum(
                                     StringBuilder ServerName,
                                     int level,
                                     ref IntPtr bufPtr,
                                     uint prefmaxlen,
                                     ref int entriesread,
                                     ref int totalentries,
                                     ref int resume_handle
                                    );

        /// <summary>
        /// This method enumerates all shares on a given server.
        /// </summary>
        /// <returns>an empty list if an error occured or no shares found.</returns>
        public List<string> EnumNetShares(String Server)
        {
            List<string> shares = new List<string>();
            try
            {
                int entriesread = 0;
                int totalentries = 0;
                int resume_handle = 0;
                // This size is the stride between records in the native buffer. The loop steps by
                // it to reach each next record.
                int nStructSize = Marshal.SizeOf(typeof(SHARE_INFO_1));

                IntPtr bufPtr = IntPtr.Zero;

                // One call with MAX_PREFERRED_LENGTH asks for every entry at once, so
                // resume_handle is not used to fetch further pages.
                int ret = NetShareEnum(new StringBuilder(Server), 1, ref bufPtr, MAX_PREFERRED_LENGTH, ref entriesread, ref totalentries, ref resume_handle);
                if (ret == NERR_Success)
                {
                    IntPtr currentPtr = bufPtr;
                    for (int i = 0; i < entriesread; i++)
                    {
                        SHARE_INFO_1 shi1 = (SHARE_INFO_1)Marshal.PtrToStructure(currentPtr, typeof(SHARE_INFO_1));
                        // The whole type value must be zero. Shares with any other type bit set,
                        // such as special administrative shares, are left out of the list.
                        if (shi1.shi1_type == 0)
                        {
                            objUtil.Write_UITrace("List Top dir in netbrowser " + shi1.shi1_netname);
                            shares.Add(shi1.shi1_netname);
                        }
                        // Moves to the next record. For example, the third record starts at bufPtr
                        // plus two times nStructSize.
                        currentPtr += nStructSize;
                    }
                    NetApiBufferFree(bufPtr);
                    return shares;
                }
                else
                    objUtil.Write_UITrace("Exception occured in NetworkView.EnumNetShares1. Error code " + ret.ToString());
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Exception occured in NetworkView.EnumNetShares2. " + ex.Message.ToString());
            }
            // On an API error or an exception, the list comes back empty, or holds whatever was
            // added before the exception.
            return shares;
        }

    }
}
