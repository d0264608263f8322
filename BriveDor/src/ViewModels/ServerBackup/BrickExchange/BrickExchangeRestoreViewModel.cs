using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using BriveDor.ViewModels.ServerBackup.CommonControls;
using BriveDor.ViewModels.ServerBackup.ExchangeServer;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Commands;

namespace BriveDor.ViewModels.ServerBackup.BrickExchange
{
    /// <summary>
    /// The Exchange brick level restore tab: the server's databases and mailboxes; the selected
    /// mailbox is restored to the destination folder while the progress shows.
    /// </summary>
    public class BrickExchangeRestoreViewModel : BaseViewModels.BaseViewModel
    {
        public const string BRICKRESTOREPROGRESS = "ExchBrickRestoreProgress.txt";
        private ObservableCollection<ExchangeBrickLevelModel> exchangeBrickLevelRestoreData;
        private ExchangeBrickLevelModel exchangeBrickLevelSelectedItem;
        private bool isCircularProgressVisible;
        private bool isProgressTabVisible;
        private bool isRestoreCancelled;

        public BrickExchangeRestoreViewModel()
        {
            ServerProgressVM = new ServerBackupProgressViewModel();
            ExchangeBrickRestoreNowCommand = new RelayCommand(o => RestoreNow(), o => ExchangeBrickLevelSelectedItem != null);
            CancelRestoreCommand = new RelayCommand(o => isRestoreCancelled = true);
        }

        public RelayCommand ExchangeBrickRestoreNowCommand { get; set; }
        public RelayCommand CancelRestoreCommand { get; set; }
        public ServerBackupProgressViewModel ServerProgressVM { get; set; }

        /// <summary>The folder the mailbox is restored to.</summary>
        public string RestoreDestination { get; set; } = string.Empty;

        public ObservableCollection<ExchangeBrickLevelModel> ExchangeBrickLevelRestoreData
        {
            get { return exchangeBrickLevelRestoreData; }
            set { exchangeBrickLevelRestoreData = value; RaisePropertyChanged(nameof(ExchangeBrickLevelRestoreData)); }
        }

        public ExchangeBrickLevelModel ExchangeBrickLevelSelectedItem
        {
            get { return exchangeBrickLevelSelectedItem; }
            set { exchangeBrickLevelSelectedItem = value; RaisePropertyChanged(nameof(ExchangeBrickLevelSelectedItem)); }
        }

        public bool IsCircularProgressVisible
        {
            get { return isCircularProgressVisible; }
            set { isCircularProgressVisible = value; RaisePropertyChanged(nameof(IsCircularProgressVisible)); }
        }

        public bool IsProgressTabVisible
        {
            get { return isProgressTabVisible; }
            set { isProgressTabVisible = value; RaisePropertyChanged(nameof(IsProgressTabVisible)); }
        }

        /// <summary>A reloaded tree has nothing selected; the progress stays shown while a restore runs.</summary>
        public void Initialize_ExchangeBrickLevelRestore_View()
        {
            ExchangeBrickLevelSelectedItem = null;
            IsProgressTabVisible = ExchangeServerControlViewModel.Instance.exchangeServer?.IsEBLRestoreInProgress == true;
        }

        /// <summary>
        /// Restores the selected mailbox (a node below a database) to RestoreDestination through
        /// the brick level restore of MSExchangeServer.
        /// </summary>
        public bool RestoreNow()
        {
            MSExchangeServer server = ExchangeServerControlViewModel.Instance.exchangeServer;
            if (server == null || ExchangeBrickLevelSelectedItem?.Parent?.Parent == null || string.IsNullOrEmpty(RestoreDestination) || server.IsEBLRestoreInProgress)
            {
                ObjUtil.Write_UITrace("BrickExchangeRestoreViewModel.RestoreNow: no mailbox or destination chosen, or a restore is running");
                return false;
            }
            isRestoreCancelled = false;
            string sessionFile = Constants.EXCH_BRICK_BKPSET + string.Format("{0:MM-dd-yyyy  HH-mm-ss}", DateTime.Now);
            server.DoBricklevelRestore(Util.GetAppDataPath(), RestoreDestination, Util.CurrentUser(ObjUtil.APPDATA_PATH), sessionFile, ExchangeBrickLevelSelectedItem.Name);
            return true;
        }

        /// <summary>
        /// Shows the restore's progress from ExchBrickRestoreProgress.txt, a line of '|'-separated
        /// fields as the brick level tool writes for backups too: description, percent, total size,
        /// completed size, completed files, remaining files.
        /// </summary>
        public void CalculateBrickRestoreProgress(string userName, Stopwatch sWatch)
        {
            try
            {
                string sFile = Util.JoinPath(Util.JoinPath(ObjUtil.APPDATA_PATH, IBCOMMON), BRICKRESTOREPROGRESS);
                TimeSpan elapsed = sWatch == null ? TimeSpan.Zero : sWatch.Elapsed;
                ServerProgressVM.ElapsedTime = string.Format("{0:00}:{1:00}:{2:00}", elapsed.Hours, elapsed.Minutes, elapsed.Seconds);
                if (!File.Exists(Util.FixPath(sFile)))
                    return;
                string[] arrFields = File.ReadAllText(Util.FixPath(sFile)).Trim().Split('|');
                if (arrFields.Length < 6)
                    return;
                ServerProgressVM.ProgressBarValue = Convert.ToInt32(arrFields[1]);
                ServerProgressVM.ProgressPercent = arrFields[1] + "%";
                ServerProgressVM.CompletedFiles = arrFields[4];
                ServerProgressVM.RemainingFiles = arrFields[5];
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BrickExchangeRestoreViewModel.CalculateBrickRestoreProgress for " + userName + ": " + ex.Message);
            }
        }

        /// <summary>True once the user cancelled the running restore.</summary>
        public bool CheckForRestoreCancel()
        {
            return isRestoreCancelled;
        }
    }
}
