/*
 * Holds part of the Hyper-V restore view model: a row type for the VM rename table, the restore
 * progress calculation, and comparers that order tree nodes. Each rename row checks its "restore
 * as" name when WPF asks for a column error, and it writes the shared restore button flag on the
 * Hyper-V restore view model as it does so. CalculateHyperVRestoreProgress turns restored bytes,
 * total bytes and stopwatch time into a percent, an elapsed time and a time left, and pushes them
 * to the progress instance. It gets the time left from CalculateEstimatedTime. The comparers log
 * only their first failure per instance and treat failing pairs as equal.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Threading;
using TreeControls.Tree;
using System.ComponentModel;
using System.Windows.Controls;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.ServerBackup.CommonControls;
using IDUserControlLib.ViewModels.Utility;
using Client.ClientEVSOperations;
using IDComponent.Utility;
using BriveDor.ViewModels.ServerBackup.VMWare;
using BriveDor.ViewModels.Utility;
using IDComponent;
using BriveDor.ViewModels.EVSOperations;
using BriveDor.ViewModels.ViewModelServices;
using BriveDor.Views.Windows;
using System.IO;
using static IDComponent.Utility.Constants;
using System.Collections;

namespace BriveDor.ViewModels.ServerBackup.Hyperv
{
    public partial class HyperVRestoreViewModel : BaseViewModel, ITreeModel
    {

        #region "Commands for HyperV"

        #region "VM Rename Table"

        /// <summary>
        /// One row of the rename table: the VM picked for restore and the name to restore it as,
        /// with per-column validation through IDataErrorInfo.
        /// </summary>
        public class VMNameRow : INotifyPropertyChanged, IDataErrorInfo
        {
            private string _selectedVM;
            public string SelectedVM
            {
                get { return _selectedVM; }
                set
                {
                    if (_selectedVM != value)
                    {
                        _selectedVM = value;
                        OnPropertyChanged(nameof(SelectedVM));
                    }
                }
            }

            /// <summary>
            /// Backs both RestoreAs and IsValid, so a change here must notify both.
            /// </summary>
            private string _restoreAs;
            public string RestoreAs
            {
                get { return _restoreAs; }
                set
                {
                    if (_restoreAs != value)
                    {
                        _restoreAs = value;
                        OnPropertyChanged(nameof(RestoreAs));
                        // IsValid is computed from _restoreAs, so bindings on it only refresh if
                        // its change is raised here too.
                        OnPropertyChanged(nameof(IsValid));
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            private void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// WPF reads this indexer for each validated column and shows the returned text as the
            /// error; an empty string means the column passes.
            /// </summary>
            public string this[string columnName]
            {
                get
                {
                    if (columnName == "RestoreAs")
                    {
                        if (string.IsNullOrWhiteSpace(_restoreAs))
                        {
                            // Every validation of a row writes the shared restore button flag. It is
                            // enabled again only when no row of the table fails.
                            HyperVControlViewModel.Instance.HyperVRestoreVM.IsHyperVRestoreButtonEnabled = false;
                            return "Restore As name is required.";
                        }
                        else if (_restoreAs.Length < 1 || _restoreAs.Length > 100)
                        {
                            // The whitespace check above has already passed here, so this branch
                            // rejects names longer than 100 characters.
                            HyperVControlViewModel.Instance.HyperVRestoreVM.IsHyperVRestoreButtonEnabled = false;
                            return "VM name can contain 1 - 100 characters";
                        }
                    }

                    // This is reached for any column other than RestoreAs and for a RestoreAs
                    // value that passes. Both re-enable the button unless another row fails.
                    HyperVControlViewModel.Instance.HyperVRestoreVM.IsHyperVRestoreButtonEnabled = HyperVControlViewModel.Instance.HyperVRestoreVM.VMNameRows.All(r => r.IsValid && r.RestoreAs.Length <= 100);
                    return string.Empty;

                }
            }


            /// <summary>
            /// Returning null means the row reports no object-level error, only the per-column
            /// messages from the indexer.
            /// </summary>
            public string Error => null;

            /// <summary>
            /// This only rejects empty or whitespace names; the 100-character limit is checked in
            /// the indexer.
            /// </summary>
            public bool IsValid => !string.IsNullOrWhiteSpace(_restoreAs);
        }
        #endregion
        #endregion

        /// <summary>
        /// Calculates and updates the Hyper-V Restore progress.
        /// </summary>
        /// <param name="swStopWatch"></param>
        /// <param name="nCompletedFiles"></param>
        /// <param name="nRemainingFiles"></param>
        /// <param name="bytesRestored"></param>
        /// <param name="dbTotalSize"></param>
        private void CalculateHyperVRestoreProgress(Stopwatch swStopWatch, int nCompletedFiles, int nRemainingFiles, long bytesRestored, long dbTotalSize)
        {

            string strProgressPercent = string.Empty;
            TimeSpan swStopWatchTS = TimeSpan.Zero;
            TimeSpan estimatedTime = TimeSpan.Zero;

            try
            {
                //Calculate the progress
                strProgressPercent = ((bytesRestored * 100) / dbTotalSize).ToString();
            }
            catch (Exception ex)
            {
                ObjUtil.Write_Trace(ObjUtil.FormatExceptionData(ex));
            }

            // When the percent could not be computed, the UI keeps its last values.
            if (string.IsNullOrEmpty(strProgressPercent))
                return;

            try
            {
                long lProgressSize = 0;

                //Percentage
                int iProgressPercent = 0;
                try
                {
                    iProgressPercent = Convert.ToInt32(strProgressPercent);

                    // This caps the percent at 100 when the restored bytes exceed the reported
                    // total.
                    if (iProgressPercent > 100)
                        iProgressPercent = 100;
                }
                catch (Exception ex)
                {
                    ObjUtil.Write_Trace("Error in AdvanceBackupInterface.CalculateHyperVRestoreProgress - CalculateHyperVRestoreProgress - Percentage Value: " + ex.ToString());
                }

                try
                {
                    // The size is rebuilt from the truncated percent rather than from
                    // bytesRestored: a total of 1000 at 25% gives 250, even if 259 bytes were
                    // restored.
                    lProgressSize = dbTotalSize * iProgressPercent / 100;
                }
                catch {; }


                //Elapsed Time
                swStopWatchTS = swStopWatch.Elapsed;
                // Hours, Minutes and Seconds are components of the TimeSpan, so whole days are not
                // part of the text.
                string strElapsedTime = String.Format("{0:00}:{1:00}:{2:00}", swStopWatchTS.Hours, swStopWatchTS.Minutes, swStopWatchTS.Seconds);



                //Estimated Time
                estimatedTime = TimeSpan.FromSeconds(Convert.ToDouble(CalculateEstimatedTime(dbTotalSize.ToString(), lProgressSize.ToString(), swStopWatchTS)));
                // For example, an estimate of 180 seconds shows as "00:03:00".
                string strEstimatedTime = String.Format("{0:00}:{1:00}:{2:00}", estimatedTime.Hours, estimatedTime.Minutes, estimatedTime.Seconds);

                //Start update progress UI
                try
                {
                    // Each progress field is set from the values computed above; any exception
                    // while setting them is swallowed so the restore goes on.
                    HyperVRestoreProgressInstance.IsElapsedTimeVisible = true;
                    HyperVRestoreProgressInstance.HeaderText = LocalizationUtility.GetLocalizationString("HYPERV_RESTORE_INPROGRESS");
                    HyperVRestoreProgressInstance.ElapsedTime = strElapsedTime;
                    HyperVRestoreProgressInstance.ProgressPercent = iProgressPercent.ToString() + "%";
                    HyperVRestoreProgressInstance.ProgressBarValue = iProgressPercent;
                    HyperVRestoreProgressInstance.EstimatedTimeLeft = strEstimatedTime;
                    HyperVRestoreProgressInstance.CompletedFiles = nCompletedFiles.ToString();
                    HyperVRestoreProgressInstance.RemainingFiles = nRemainingFiles.ToString();
                }
                catch { ;}
            }
            catch (Exception ex)
            {
                ObjUtil.Write_Trace("Error in AdvanceBackupInterface.CalculateHyperVRestoreProgress - CalculateProgress: " + ex.ToString());
            }

        }

        /// <summary>
        /// Calculates the estimating restore time
        /// </summary>
        /// <param name="strTotalSize">Total File Size</param>
        /// <param name="strCompletedSize">Completed File Size</param>
        /// <param name="ts">STopWATCH.ELAPSED</param>
        /// <returns></returns>
        private static decimal CalculateEstimatedTime(string strTotalSize, string strCompletedSize, TimeSpan ts)
        {

            // Stays 0 when the sizes cannot be parsed or nothing is complete yet, so callers see
            // no time left in those cases.
            decimal decTotalSeconds = 0;

            try
            {
                long lTotalSize = 0;
                long lCompletedSize = 0;

                lTotalSize = Convert.ToInt64(strTotalSize);
                lCompletedSize = Convert.ToInt64(strCompletedSize);

                // Assumes the rate so far holds for the rest: 60 s for 250 of 1000 bytes gives 60
                // / 250 * 750 = 180 seconds. A completed size of 0 makes the decimal division
                // throw, and the catch returns 0.
                decTotalSeconds = (decimal)ts.TotalSeconds / (decimal)lCompletedSize * (decimal)(lTotalSize - lCompletedSize);
            }
            catch (Exception) { ;}

            return decTotalSeconds;
        }
        /// <summary>
        /// Only sets the flag; the view bound to IsRestoreProgressTabVisible shows the tab.
        /// </summary>
        private void ShowRestoreProgressTab()
        {
            IsRestoreProgressTabVisible = true;
        }

        #region CompareModel

        /// <summary>
        /// Orders tree nodes by name, ignoring case.
        /// </summary>
        public class CompareTreeDetailNames : IComparer<TreeDetails>
        {
            /// <summary>
            /// Set on the first failure, so a sort over many nodes writes only one trace line per
            /// comparer instance.
            /// </summary>
            private bool _isErrorLogged = false;
            public int Compare(TreeDetails node1, TreeDetails node2)
            {
                try
                {
                    // A null node throws when Name is read; the catch then treats the pair as
                    // equal.
                    return string.Compare(node1.Name, node2.Name, true);
                }
                catch (Exception ex)
                {
                    if (!_isErrorLogged)
                    {
                        _isErrorLogged = true;
                        new Util(BriveDor.ViewModels.Utility.CurrentUserData.AppPath, BriveDor.ViewModels.Utility.CurrentUserData.ExePath).Write_UITrace("Error in HyperVRestoreViewModel.CompareTreeDetailNames: " + ex.Message);
                    }
                    return 0;
                }
            }
        }

        /// <summary>
        /// Orders tree nodes by the byte count parsed from their formatted size text.
        /// </summary>
        public class CompareTreeDetailSizes : IComparer<TreeDetails>
        {
            private bool _isErrorLogged = false;
            public int Compare(TreeDetails node1, TreeDetails node2)
            {
                int v = 0;
                try
                {
                    // Any pair that includes a file compares as equal, so only non-file nodes are
                    // ordered by size.
                    if (node1.ResType == TreeDetails.ResourceType.File || node2.ResType == TreeDetails.ResourceType.File) return 0;
                    // Leaves v at 0 when both sizes parse to the same byte count.
                    if (Util.GetSizeinBytes(node1.FormattedSize) > Util.GetSizeinBytes(node2.FormattedSize)) v = 1;
                    else if (Util.GetSizeinBytes(node1.FormattedSize) < Util.GetSizeinBytes(node2.FormattedSize)) v = -1;
                }
                catch (Exception ex)
                {
                    if (!_isErrorLogged)
                    {
                        _isErrorLogged = true;
                        new Util(BriveDor.ViewModels.Utility.CurrentUserData.AppPath, BriveDor.ViewModels.Utility.CurrentUserData.ExePath).Write_UITrace("Error in HyperVRestoreViewModel.CompareTreeDetailSizes: " + ex.Message);
                    }
                }
                return v;
            }
        }

        /// <summary>
        /// Orders tree nodes by their modified date text, parsed with DateTime.Parse.
        /// </summary>
        public class CompareTreeDetailModifiedDates : IComparer<TreeDetails>
        {
            private bool _isErrorLogged = false;
            public int Compare(TreeDetails node1, TreeDetails node2)
            {
                try
                {
                    DateTime date = DateTime.Parse(node1.ModifiedDate);
                    // When either date text cannot be parsed, the exception is caught and the pair
                    // compares as equal.
                    return date.CompareTo(DateTime.Parse(node2.ModifiedDate));
                }
                catch (Exception ex)
                {
                    if (!_isErrorLogged)
                    {
                        _isErrorLogged = true;
                        new Util(BriveDor.ViewModels.Utility.CurrentUserData.AppPath, BriveDor.ViewModels.Utility.CurrentUserData.ExePath).Write_UITrace("Error in HyperVRestoreViewModel.CompareTreeDetailModifiedDates: " + ex.Message);
                    }
                    return 0;
                }
            }
        }

        /// <summary>
        /// Orders tree nodes by their version, read as a whole number.
        /// </summary>
        public class CompareTreeDetailVersions : IComparer<TreeDetails>
        {
            private bool _isErrorLogged = false;
            public int Compare(TreeDetails node1, TreeDetails node2)
            {
                int version;
                try
                {
                    // Version text that is not a whole number throws here, and the pair compares
                    // as equal.
                    version = int.Parse(node1.Version);
                    version = version.CompareTo(int.Parse(node2.Version));
                }
                catch (Exception ex)
                {
                    if (!_isErrorLogged)
                    {
                        _isErrorLogged = true;
                        new Util(BriveDor.ViewModels.Utility.CurrentUserData.AppPath, BriveDor.ViewModels.Utility.CurrentUserData.ExePath).Write_UITrace("Error in HyperVRestoreViewModel.CompareTreeDetailVersions: " + ex.Message);
                    }
                    // Makes a failing pair compare as equal, like the other comparers.
                    version = 0;
                }
                return version;
            }
        }
        #endregion
    }
}
