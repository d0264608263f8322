/*
 * Lists the computers that the Windows shell shows under its Network folder, reading each item's
 * parsing name through the GongSolutions shell wrapper. The constructor stores the shared Util
 * used for tracing and looks up several resource names.
 */
using IDComponent.AppResource;
using IDComponent.Utility;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GongSolutions.Shell;

namespace IxteZo.DiskImage
{
    public class NetworkListModel
    {
        // shell "Network" virtual folder (CSIDL_NETWORK)
        private const Environment.SpecialFolder NetworkFolder = (Environment.SpecialFolder)18;

        string IBCOMMON = string.Empty, IBWINIDRIVEINI = string.Empty, ELMERAIDRIVE = string.Empty, IBWINSERVERINI = string.Empty;
        Util objUtil;

        public NetworkListModel(Util util)
        {
            objUtil = util;
            IBCOMMON = ResourceDictionary.Resources.GetResource("IBCOMMON");
            IBWINIDRIVEINI = ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
            ELMERAIDRIVE = ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            IBWINSERVERINI = ResourceDictionary.Resources.GetResource("IBWINSERVERINI");
        }

        /// <summary>
        /// Enumerates only folder items of the Network folder and strips a leading \\. For example,
        /// "\\FS01" becomes "FS01", and a name without the prefix is kept as is. The method has no
        /// await, so it runs to completion on the caller's thread before the task is returned. On
        /// an exception it returns null, not an empty list, so callers must check for null.
        /// </summary>
        public async Task<List<string>> get_allNetworkdrivers()
        {
            try
            {
                objUtil.Write_Trace("Entering method to get all network drives.");
                List<string> networkdrivers = new List<string>();
                IEnumerator<ShellItem> netPlaces = new ShellItem(NetworkFolder).GetEnumerator(GongSolutions.Shell.Interop.SHCONTF.FOLDERS);
             
                string parsingName = string.Empty;
               
                while (netPlaces.MoveNext())
                {
                    parsingName = netPlaces.Current.ParsingName;
                    if (netPlaces.Current.ParsingName.StartsWith(@"\\"))
                        parsingName = netPlaces.Current.ParsingName.Substring(2);
                    networkdrivers.Add(parsingName);
                }
                return networkdrivers;
            }
            catch (Exception x)
            {
                objUtil.Write_Trace("Error in NetworkPathForBrowser.ippathcomboBox_SelectedIndexChanged: " + x.ToString());
            }
            return null;
        }
    }
}
