/*
 * Runs the two backup-set actions of this view model: starting a backup and editing which items
 * the backup set holds. BackupNow picks a parameter builder by backup type, stamps it with a new
 * log session file, registers the executor for the backup operation and awaits it.
 * ModifyBackupSetExecute shows a tree selection dialog owned by the caller's window and compares
 * the old and new selections through AddNetworkItemstoBackupset. It refreshes the items only when
 * that call accepts. Both methods are async void, so each catches and traces its own exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using System.Reflection;
using Client.Utility;
using IDComponent;
using System.IO;
using IDComponent.Utility;
using System.Threading;
using Microsoft.Win32;
using Client.ClientEVSOperations;
using System.Windows.Controls;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.ViewModelServices;
using IDUserControlLib.Views.Windows.NetworkPathBox;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IDUserControlLib.ViewModels.Utility;

namespace BriveDor.ViewModels.Backup
{
    public partial class BackupGridViewModel : BriveDor.ViewModels.BaseViewModels.BaseViewModel
    {
        /// <summary>
        /// Starts the backup operation for the current backup type.
        /// </summary>
        private async void BackupNow(string destinationPath, bool isScheduled = false)
        {
            try
            {
                // CreateTimeStampFile fills this in through ref, and the name is then copied into
                // whichever operation object is built below.
                string logSession = "";
                Util.CreateTimeStampFile(ref logSession);
                ExecuteThread objExecute = new ExecuteThread();
                GlobalOperation objOperation = new GlobalOperation();
                GlobalType.SearchMethods objSearch = new GlobalType.SearchMethods();
                GlobalType.RenameDetail objRename = new GlobalType.RenameDetail();
                // Type checks use invariant upper-casing, so "online" and "Online" both match. A
                // type matching none of the four names keeps the default GlobalOperation, which
                // has no session file set.
                if (BackupType.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "ONLINE" || (BackupType.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "MAPPED"))
                {
                    objOperation = GetOnlineBackupParameters();
                    objOperation.sSessionFile = logSession;
                    // Mapped backups against a dedup server also set IsNoStat on top of the online
                    // parameters.
                    if ((BackupType.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "MAPPED") && UtilDedup.Instance.IsDedupServer)
                    {
                        objOperation.IsNoStat = true;
                    }
                }
                if ((BackupType.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "LOCAL") || (BackupType.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "EXPRESS"))
                {
                    objOperation = GetLocalBackupParameters();
                    objOperation.sSessionFile = logSession;
                }

                // Registration happens before the await, so the executor is already recorded for
                // the backup operation while it runs.
                CurrentUserData.SetDictionary(OperationType.Backup, objExecute);

                await objExecute.ThreadInterfaceAsync(objOperation, objSearch, objRename);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.BackupNow" + ex.Message);
            }
        }

        /// <summary>
        /// Modify backupset panel.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="treeViewWindow"></param>
        private async void ModifyBackupSetExecute(object obj, IDUserControlLib.TreeViewWindow treeViewWindow)
        {
            try
            {
                LocalizationUtility.GetLocalizedMessage("LBLSELECTFILESFORBKP");

                UserControl userControl = obj as UserControl;
                treeViewWindow.Owner = Window.GetWindow(userControl);
                treeViewWindow.Owner.IsEnabled = false;
                List<string> oldSelectedItems = new List<string>();
                if (SelectedTreeViewItems != null)
                {
                    // Keeps the selection from before the dialog, without duplicates, so it can be
                    // compared with the new choice.
                    oldSelectedItems = SelectedTreeViewItems.Distinct().ToList();
                }

                // ShowDialog returns a nullable bool, and the direct cast throws if it is null;
                // the catch below logs that case.
                if ((bool)treeViewWindow.ShowDialog())
                {
                    List<string> selectedPath = new List<string>();
                    if (treeViewWindow.SelectedItems != null)
                    {
                        selectedPath = treeViewWindow.SelectedItems.Distinct().ToList();
                    }
                    // A false result ends the method here, and the items are not refreshed.
                    if (AddNetworkItemstoBackupset(oldSelectedItems, selectedPath, treeViewWindow) == false)
                    {
                        return;
                    }
                    else
                    {
                        // This comparison is case-sensitive, unlike the ones in BackupNow: "local"
                        // passes false, while "LOCAL" passes true.
                        InternalUpdateItems(BackupType != "local");
                    }

                }

            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.ModifyBackupSetExecute " + ex.Message);
                // A second trace records the type name, the method name and the full exception
                // text, including its stack trace.
                string strException = string.Format("Location: {0}.{1}" + ". Error: " + "{2}", this.GetType().Name,
            MethodInfo.GetCurrentMethod().Name, ex.ToString());
                ObjUtil.Write_UITrace(strException);
            }
        }
    }
}
