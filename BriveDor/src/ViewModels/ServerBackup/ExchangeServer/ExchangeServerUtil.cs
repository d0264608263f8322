/*
 * Provides static helpers for an Exchange server backup screen: a folder picker and a check of
 * which Exchange version is installed. The picker opens a modal tree dialog owned by the caller's
 * window and returns the chosen folder, or an empty string. The version check reads a file version
 * from a system driver or, failing that, from a DLL path in the registry. It maps the first digits
 * to a release year, which it writes to a profile file and to sExchangeVersion.
 */
using System;
using System.IO;
using Client.Utility;
using IDComponent.Utility;
using BriveDor.ViewModels.BaseViewModels;
using System.Windows.Controls;
using IDUserControlLib;
using IDUserControlLib.ViewModels.FolderSelection;
using System.Windows;
using System.Diagnostics;
using ExchDBBkp;


namespace BriveDor.ViewModels.ServerBackup.ExchangeServer
{
    public class ExchangeServerUtil : BaseViewModel
    {

	  public MSExchangeServer exchangeServer;
        /// <summary>
        /// Set only when GetExchangeVersionInfo recognises a version, as 2000, 2003, 2007, 2010 or
        /// 2013; an unrecognised version leaves any earlier value in place.
        /// </summary>
        public static long sExchangeVersion = 0;
        /// <summary>
        /// Both resource strings are read once when the class is first used, and they name the
        /// profile file and section that the version is written to.
        /// </summary>
        private static readonly string IBWININI = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
        private static readonly string ELMERAIDRIVE = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");

        /// <summary>
        /// Returns the FullPath of the selected tree node, or an empty string when the dialog is
        /// cancelled, nothing is selected, the path is blank or any error occurs. Callers therefore
        /// cannot tell a cancel apart from a failure. The dialog's owner is the window that
        /// contains obj.
        /// </summary>
        public static string GetSelectedPath(string title, object obj, bool isRestore = false)
        {
            GlobalOperation gblop = new GlobalOperation();
            Util util = new Util(gblop.sAppPath, gblop.sEXEPath, Util.StripSpecialChars(Util.GetCurrentProfilename()));
		try
            {
                TreeViewWindow wnd = new TreeViewWindow(title, "", false, false, false, null, FolderSelectionType.FolderOnly, false, null, FileSelectionType.NoExtensionFilter, true, "");
                var control = obj as UserControl;
                wnd.Owner = Window.GetWindow(control);
                wnd.Owner.IsEnabled = false;
                // ShowDialog returns a nullable bool, and only a true result with a selected node
                // goes on to read a path.
                if (wnd.ShowDialog().Value && wnd.CustomTree.treeView.SelectedItem != null)
                {
                    var nodeViewModel = wnd.CustomTree.treeView.SelectedItem as DirectoryNodeViewModel;
                    string sPath = nodeViewModel.FullPath;
                    if (!string.IsNullOrWhiteSpace(sPath))
                    {
                        return sPath;
                    }
                }
                return string.Empty;
            }
            catch (Exception e)
            {
                util.Write_UITrace("Error in ExchangeServerUtil.GetSelectedPath: " + e.Message.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// Errors are swallowed by the empty catch, so a failure partway through leaves the profile
        /// with whatever values had been written up to that point.
        /// </summary>
        public static void GetExchangeVersionInfo()
        {
            GlobalOperation gblop = new GlobalOperation();
            Util util = new Util(gblop.sAppPath, gblop.sEXEPath, Util.StripSpecialChars(Util.GetCurrentProfilename()));
		try
  	    {
                string sExchLib = "";
                string sVersion = "";
                sExchLib = Environment.SystemDirectory;  // System32
                if (!sExchLib.EndsWith(@"\"))
                    sExchLib += @"\";
                // Builds a path of the form System32\Drivers\exifs.sys; the backslash check stops
                // a doubled separator.
                sExchLib += @"Drivers\exifs.sys";

                if (File.Exists(sExchLib))
                {
                    sVersion = FileVersionInfo.GetVersionInfo(sExchLib).FileVersion;
                    // Keeps only the first three characters of the file version, for example
                    // 6.5.7638.1 becomes 6.5 and 14.03.0123.000 becomes "14.". A version shorter
                    // than three characters throws, and the outer catch handles it.
                    sVersion = sVersion.Substring(0, 3);
                }
                else
                {
                    string sEsebcliPath = "";
                    object oString = Util.ReadFromRegistry("HKEY_LOCAL_MACHINE", @"SYSTEM\CurrentControlSet\Control\BackupRestore\DllPaths", "esebcli2");
                    // A missing registry value leaves the path empty, File.Exists then returns
                    // false, and sVersion stays empty.
                    if(oString != null)
                        sEsebcliPath = oString.ToString();

                    if (File.Exists(sEsebcliPath))
                    {
                        sVersion = FileVersionInfo.GetVersionInfo(sEsebcliPath).FileVersion;
                        sVersion = sVersion.Substring(0, 3);
                    }
                }

                if (!string.IsNullOrEmpty(sVersion))
                {
                    if (sVersion == "6.0")
		               {
                        util.WriteUserProfile(Util.GetLocalPath(), "\\" + IBWININI, ELMERAIDRIVE, "ExchVersion", "2000");
                        ExchangeServerUtil.sExchangeVersion = Convert.ToInt32("2000");
			}
			else if (sVersion == "6.5")
                    {
                        util.WriteUserProfile(Util.GetLocalPath(), "\\" + IBWININI, ELMERAIDRIVE, "ExchVersion", "2003");
                        ExchangeServerUtil.sExchangeVersion = Convert.ToInt32("2003");
                    }
                    else if (sVersion.Substring(0, 1) == "8" || (sVersion.Substring(0, 2) == "08"))
                    {
                        util.WriteUserProfile(Util.GetLocalPath(), "\\" + IBWININI, ELMERAIDRIVE, "ExchVersion", "2007");
                        ExchangeServerUtil.sExchangeVersion = Convert.ToInt32("2007");
                    }
                    else if (sVersion.Substring(0, 2) == "14")
                    {
                        util.WriteUserProfile(Util.GetLocalPath(), "\\" + IBWININI, ELMERAIDRIVE, "ExchVersion", "2010");
                        ExchangeServerUtil.sExchangeVersion = Convert.ToInt32("2010");
                    }
                    else if(sVersion.Substring(0,2)=="15")
                    {
                        util.WriteUserProfile(Util.GetLocalPath(), "\\" + IBWININI, ELMERAIDRIVE, "ExchVersion", "2013");
                        ExchangeServerUtil.sExchangeVersion = Convert.ToInt32("2013");
                    }
                    else if (sVersion.Substring(0, 2) == "16")
                    {
                        util.WriteUserProfile(Util.GetLocalPath(), "\\" + IBWININI, ELMERAIDRIVE, "ExchVersion", "2013");
                        ExchangeServerUtil.sExchangeVersion = Convert.ToInt32("2013");
                    }
                    else
                        util.WriteUserProfile(Util.GetLocalPath(), "\\" + IBWININI, ELMERAIDRIVE, "ExchVersion", "0");
                }
                else
                {
                    util.WriteUserProfile(Util.GetLocalPath(), "\\" + IBWININI, ELMERAIDRIVE, "ExchVersion", "0");
                }
                // ExchSPNo is cleared whenever the version step completes without an exception.
                util.WriteUserProfile(Util.GetLocalPath(), @"\" + IBWININI, ELMERAIDRIVE, "ExchSPNo", "");        
	    }
            catch (System.Exception)
            {
            }	
	}
    }
}
