/*
 * Loads the Exchange mailbox tree for the brick-level backup and restore screens through one
 * shared instance that owns a backup view model and a restore view model. Each of the two commands
 * detects the Exchange version in a background task, saves it to the user profile, puts a new
 * MSExchangeServer for that version on the shared ExchangeServerControlViewModel, and builds a
 * tree with ExchangeBrickLevelModel while a progress indicator shows. The backup path keeps the
 * mailbox table in m_Exchange. When a different cluster server is picked, the tree is rebuilt from
 * that table. BrickLevelParserResponse holds progress values for a brick-level job as text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.ServerBackup.ExchangeServer;
using System.Windows.Threading;
using IDUserControlLib.ViewModels.Commands;
using IDComponent.Utility;
using BriveDor.ViewModels.ViewModelServices;

namespace BriveDor.ViewModels.ServerBackup.BrickExchange
{
    /// <summary>
    /// The constructor is private, so callers reach the one shared object through Instance.
    /// </summary>
    public class BrickExchangeControlViewModel : BaseViewModel
    {
        /// <summary>
        /// The catch block of the backup command writes this field directly. That resets the
        /// checkbox without going through the setter, which would check restore progress and could
        /// start the command again.
        /// </summary>
        private bool isBrickExchangeServerBackupTabChecked;

        public BrickExchangeBackupViewModel BrickExchangeBackupVM { get; set; }
        public BrickExchangeRestoreViewModel BrickExchangeRestoreVM { get; set; }

        #region VARIABLES

        #region Variables Declaration

        /// <summary>
        /// Filled by the backup command and read later by ClusterExchangeServerIndexChanged. The
        /// restore command fills its own local table, so restoring never replaces these contents.
        /// </summary>
        Hashtable m_Exchange = new Hashtable();
        public ServerBackupViewModel ServerBackupViewModel { get; set; }
        /// <summary>
        /// Serialises the clear-and-refill of the backup tree in the 2010/2013 branch of the backup
        /// command.
        /// </summary>
        object _lock = new object();

        #endregion

        #region PROPERTIES
        #region Structure

        public struct Brick_Value
        {
            public string sBackupSetName;
            public string sServerName;
            public string sDomainName;
            public string sUsersname;
            public string sFoldersname;
            public string sSelectAll;
            public string sSearchingOption;
            public string sDatawise;
            public string sFromDate;
            public string sToDate;
            public string sMessageWise;
            public string sSubject;
            public string sAttachment;
            public int lexchversion;
            public string cpydata;
            public string merdata;
            public string rlcdata;
        }

        #endregion

        #region Commands

        public RelayCommand ExchangeBrickLevelBackupCommand { get; set; }
        public RelayCommand ExchangeBrickLevelRestoreCommand { get; set; }

        #endregion

        #region Properties
        /// <summary>
        /// A change is dropped without notification while a server restore is in progress, so the
        /// bound checkbox keeps its old state. The backup command runs before the field is updated.
        /// This order matters because the command returns at once when the flag is already true.
        /// The command is not awaited, so the setter goes on once the command reaches its first
        /// await.
        /// </summary>
        public bool IsBrickExchangeServerBackupTabChecked
        {
            get => isBrickExchangeServerBackupTabChecked;
            set
            {
                if (isBrickExchangeServerBackupTabChecked != value)
                {
                    if (BriveDor.ViewModels.ViewModelServices.ViewModelService.Instance.CheckServerRestoreProgress())
                    {
                        return;
                    }
                    if (value == true)
                    {
                        ExchangeBrickLevelBackupCommandExecute(null);
                    }
                    isBrickExchangeServerBackupTabChecked = value;
                    RaisePropertyChanged(nameof(IsBrickExchangeServerBackupTabChecked));
                }
            }
        }

        private static BrickExchangeControlViewModel _instance = null;
        /// <summary>
        /// The instance is created on first access and the same one is returned afterwards.
        /// </summary>
        public static BrickExchangeControlViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new BrickExchangeControlViewModel();
                }
                return _instance;
            }
        }
        #endregion
        #endregion
        #endregion

        #region CONSTRUCTOR

        private BrickExchangeControlViewModel()
        {
            BrickExchangeBackupVM = new BrickExchangeBackupViewModel();
            BrickExchangeRestoreVM = new BrickExchangeRestoreViewModel();
            // Lets a change of the selected cluster server in the backup view model rebuild the
            // tree.
            BrickExchangeBackupVM.ClusterExchangeServerChanged += ClusterExchangeServerIndexChanged;
            // Both commands can always execute. The Task each one returns is discarded, so errors
            // are handled only inside the methods' own catch blocks.
            this.ExchangeBrickLevelBackupCommand = new RelayCommand(o => ExchangeBrickLevelBackupCommandExecute(o), (p) => { return true; });
            this.ExchangeBrickLevelRestoreCommand = new RelayCommand(o => ExchangeBrickLevelRestoreCommandExecute(o), (p) => { return true; });
        }
        #endregion
        #region CheckBox Checked, Validate

        /// <summary>
        /// Returns at once if the tab flag is already set. For example, a tab that is checked and
        /// clicked again does not reload. Otherwise it clears the old tree, marks backup mode and
        /// shows progress before the slow Exchange work.
        /// </summary>
        private async Task ExchangeBrickLevelBackupCommandExecute(object o)
        {
            try
            {
                if (IsBrickExchangeServerBackupTabChecked)
                {
                    return;
                }
                BrickExchangeBackupVM.ExchangeBrickLevelBackupData = null;
                BrickExchangeBackupVM.ExchangeBrickLevelBackup = true;
                BrickExchangeBackupVM.IsCircularProgressVisible = true;

                await Task.Run(() =>
                {
                    // Detects the version first, because the profile entry, the MSExchangeServer
                    // instance and the branch below all depend on
                    // ExchangeServerUtil.sExchangeVersion.
                    ExchangeServerUtil.GetExchangeVersionInfo();
                    ObjUtil.WriteUserProfile(Util.GetAppDataPath() + @"\" + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "ExchVersion", Convert.ToString(ExchangeServerUtil.sExchangeVersion));
                    ExchangeServerControlViewModel.Instance.exchangeServer = new MSExchangeServer(ExchangeServerUtil.sExchangeVersion);
                    string sAlwaysOnAvailabilityGroup = string.Empty;
                    List<string> sEBLServername = new List<string>();
                    // Both 2003 and 2007 build the tree with Fill2003ExchangeTreeView. A version
                    // other than 2003, 2007, 2010 or 2013 leaves the tree null.
                    if (ExchangeServerUtil.sExchangeVersion == 2003)
                    {
                        ExchangeServerControlViewModel.Instance.exchangeServer.FillExchangeviewfor2003(ref sAlwaysOnAvailabilityGroup, ref m_Exchange);
                        BrickExchangeBackupVM.ExchangeBrickLevelBackupData = ExchangeBrickLevelModel.Fill2003ExchangeTreeView(sAlwaysOnAvailabilityGroup, m_Exchange);
                    }
                    else if (ExchangeServerUtil.sExchangeVersion == 2007)
                    {
                        ExchangeServerControlViewModel.Instance.exchangeServer.FillExchangeViewfor2007(ref sAlwaysOnAvailabilityGroup, ref m_Exchange);
                        BrickExchangeBackupVM.ExchangeBrickLevelBackupData = ExchangeBrickLevelModel.Fill2003ExchangeTreeView(sAlwaysOnAvailabilityGroup, m_Exchange);
                    }
                    else if (ExchangeServerUtil.sExchangeVersion == 2010 || ExchangeServerUtil.sExchangeVersion == 2013)
                    {
                        // The tree data is cleared in place before FillMailboxfortree refills the
                        // server list and m_Exchange.
                        lock (_lock)
                        {
                            if (BrickExchangeBackupVM.ExchangeBrickLevelBackupData != null)
                            {
                                BrickExchangeBackupVM.ExchangeBrickLevelBackupData.Clear();
                            }
                            ExchangeServerControlViewModel.Instance.exchangeServer.FillMailboxfortree(ref sEBLServername, ref m_Exchange);
                            // More than one server name means a cluster. For example, ["A","B"]
                            // adds A and B to the combo box if they are not already there, selects
                            // A, and builds the tree for A. One name builds the tree for that
                            // server. An empty list leaves the tree cleared or null.
                            if (sEBLServername.Count > 1)
                            {
                                //cluster case

                                BrickExchangeBackupVM.IsClusterExchange = true;
                                ObjUtil.WriteUserProfile(ObjUtil.APPDATA_PATH + @"\" + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "ClusterEXCH", "1");
                                // The combo box collection is changed on the dispatcher thread
                                // because this code runs inside Task.Run, and the collection is
                                // bound to the UI.
                                Application.Current.Dispatcher.Invoke(() => 
                                {
                                    foreach (string ser in sEBLServername)
                                    {
                                        if (!BrickExchangeBackupVM.ClusterExchangeComboBox.Contains(ser))
                                        {
                                            BrickExchangeBackupVM.ClusterExchangeComboBox.Add(ser);
                                        }
                                    }
                                    // Index 0 is the first entry in the whole collection, not
                                    // necessarily sEBLServername[0]. If earlier names were kept
                                    // from a previous load, the selection and the tree built below
                                    // can point to different servers.
                                    BrickExchangeBackupVM.ClusterExchangeSelectedItem = BrickExchangeBackupVM.ClusterExchangeComboBox[0];
                                });
                                BrickExchangeBackupVM.ExchangeBrickLevelBackupData = ExchangeBrickLevelModel.Fill2010ExchangeTreeView(sEBLServername[0], m_Exchange);
                            }
                            else
                            {
                                if (sEBLServername.Count > 0 )
                                {
                                    sAlwaysOnAvailabilityGroup = sEBLServername[0];
                                    BrickExchangeBackupVM.ExchangeBrickLevelBackupData = ExchangeBrickLevelModel.Fill2010ExchangeTreeView(sAlwaysOnAvailabilityGroup, m_Exchange);
                                }
                            }
                                
                        }

                    }
                });
                // Runs after the background task finishes, back on the context the command was
                // called from.
                BrickExchangeBackupVM.Initialize_ExchangeBrickLevelBackup_View();
                BrickExchangeBackupVM.IsCircularProgressVisible = false;
            }
            catch (Exception ex)
            {
                // Any failure, including one inside the background task, hides the progress
                // indicator and unchecks the tab. Because the tab is unchecked, the next check can
                // run the load again.
                ObjUtil.Write_UITrace("Error in BrickExchangeControlViewModel.ExchangeBrickLevelBackupCommandExecute: " + ex.Message.ToString());
                BrickExchangeBackupVM.IsCircularProgressVisible = false;
                isBrickExchangeServerBackupTabChecked = false;
                RaisePropertyChanged(nameof(IsBrickExchangeServerBackupTabChecked));
            }
        }

        /// <summary>
        /// This handler is async void. Its try block catches failures from the awaited task,
        /// because otherwise they would surface on the synchronization context. The whole rebuild
        /// is sent back to the dispatcher thread, so Task.Run only passes the work back to the UI.
        /// </summary>
        public async void ClusterExchangeServerIndexChanged()
        {
            try
            {
                BrickExchangeBackupVM.IsCircularProgressVisible = true;
                await Task.Run(() =>
                {
                    Application.Current.Dispatcher.Invoke(() => 
                    {
                    ObjUtil.Write_UITrace(string.Format("Cluster Index {0}",BrickExchangeBackupVM.IsClusterExchange));
                    // Only a cluster rebuilds anything. For a single server the change is traced
                    // and nothing else happens.
                    if (BrickExchangeBackupVM.IsClusterExchange)
                    {
                        //cluster case
                        BrickExchangeBackupVM.ExchangeBrickLevelBackupData.Clear();
                        ObjUtil.Write_UITrace("Index changed to "+ BrickExchangeBackupVM.ClusterExchangeSelectedItem);
                        // Uses the m_Exchange table filled by the last backup load, with the newly
                        // selected server name.
                        BrickExchangeBackupVM.ExchangeBrickLevelBackupData = ExchangeBrickLevelModel.Fill2010ExchangeTreeView(BrickExchangeBackupVM.ClusterExchangeSelectedItem, m_Exchange);
                    }
                    });
                });
                BrickExchangeBackupVM.IsCircularProgressVisible = false;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BrickExchangeControlViewModel.ClusterExchangeServerIndexChanged: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Has no guard flag, so every call reloads. It switches the backup view model out of
        /// backup mode and builds the restore tree from a local table. Because of that, m_Exchange
        /// and the cluster selection are left unchanged.
        /// </summary>
        private async Task ExchangeBrickLevelRestoreCommandExecute(object o)
        {
            try
            {
                BrickExchangeBackupVM.ExchangeBrickLevelBackup = false;
                BrickExchangeRestoreVM.ExchangeBrickLevelRestoreData = null;
                BrickExchangeRestoreVM.IsCircularProgressVisible = true;
                await Task.Run(() =>
                {
                    ExchangeServerUtil.GetExchangeVersionInfo();
                    ObjUtil.WriteUserProfile(Util.GetAppDataPath() + @"\" + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "ExchVersion", Convert.ToString(ExchangeServerUtil.sExchangeVersion));
                    ExchangeServerControlViewModel.Instance.exchangeServer = new MSExchangeServer(ExchangeServerUtil.sExchangeVersion);
                    Hashtable oExchange = new Hashtable();
                    string sAlwaysOnAvailabilityGroup = string.Empty;
                    List<string> sEBLServername = new List<string>();
                    if (ExchangeServerUtil.sExchangeVersion == 2003)
                    {
                        ExchangeServerControlViewModel.Instance.exchangeServer.FillExchangeviewfor2003(ref sAlwaysOnAvailabilityGroup, ref oExchange);
                        BrickExchangeRestoreVM.ExchangeBrickLevelRestoreData = ExchangeBrickLevelModel.Fill2003ExchangeTreeView(sAlwaysOnAvailabilityGroup, oExchange);
                    }
                    else if (ExchangeServerUtil.sExchangeVersion == 2007)
                    {
                        ExchangeServerControlViewModel.Instance.exchangeServer.FillExchangeViewfor2007(ref sAlwaysOnAvailabilityGroup, ref oExchange);
                        BrickExchangeRestoreVM.ExchangeBrickLevelRestoreData = ExchangeBrickLevelModel.Fill2003ExchangeTreeView(sAlwaysOnAvailabilityGroup, oExchange);
                    }
                    else if (ExchangeServerUtil.sExchangeVersion == 2010 || ExchangeServerUtil.sExchangeVersion == 2013)
                    {
                        // For 2010 and 2013 it always uses the first server name and never fills
                        // the cluster combo box. An empty list leaves the restore tree null.
                        ExchangeServerControlViewModel.Instance.exchangeServer.FillMailboxfortree(ref sEBLServername, ref oExchange);
                        if (sEBLServername.Count > 0)
                        {
                            sAlwaysOnAvailabilityGroup = sEBLServername[0];
                            BrickExchangeRestoreVM.ExchangeBrickLevelRestoreData = ExchangeBrickLevelModel.Fill2010ExchangeTreeView(sAlwaysOnAvailabilityGroup, oExchange);
                        }
                    }
                });
                // Runs only after the background load has finished, so the view is initialised
                // from the data that was just built.
                BrickExchangeRestoreVM.Initialize_ExchangeBrickLevelRestore_View();
                BrickExchangeRestoreVM.IsCircularProgressVisible = false;
            }
            catch (Exception ex)
            {
                // Unlike the backup path, the error is also shown to the user in a message box.
                ObjUtil.Write_UITrace("Error in BrickExchangeControlViewModel.ExchangeBrickLevelRestoreCommandExecute: " + ex.Message.ToString());
                BrickExchangeRestoreVM.IsCircularProgressVisible = false;
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
    }

    /// <summary>
    /// Every progress value except IsIncrementalBackup is kept as a string, so percentages, sizes,
    /// rates and times must be parsed by whoever reads them.
    /// </summary>
    public class BrickLevelParserResponse
    {
        public string VmName { get; set; }
        public string ProgressStatus { get; set; }
        public string ProgressPercentage { get; set; }
        public string TotElapsedTime { get; set; }
        public string TotTimeLeft { get; set; }
        public bool IsIncrementalBackup { get; set; }

        public string CompletedFiles { get; set; }
        public string RemainingFiles { get; set; }

        public string FileName { get; set; }
        public string fCumSize { get; set; }
        public string fTottrfrate { get; set; }
        public string fTrfrate { get; set; }
        public string FileSize { get; set; }
    }
}
