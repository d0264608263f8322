/*
 * Switches a SharePoint area between a backup view and a restore view by setting two tab flags,
 * which raise change notifications through SetProperty. A lazily created shared instance is
 * offered, though the public constructor also allows separate instances. The constructor builds
 * both child view models and two commands that can always run, and starts on the backup tab.
 * Choosing restore resets the restore controls. Choosing backup first asks a shared service
 * whether a restore is running and, if so, keeps the restore tab selected.
 */
using IDUserControlLib.ViewModels.Commands;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.ViewModelServices;
using System;
using System.Windows;
using System.Windows.Threading;

namespace BriveDor.ViewModels.ServerBackup.MS_SharePoint
{
    public class MSSharePointControlViewModel : BaseViewModel
    {
        #region Private Variables

        private bool _isMSSharePointBackupTab;
        private bool _isMSSharePointRestoreTab;

        public static MSSharePointControlViewModel _instance;
        #endregion

        #region Properties
        public bool IsMSSharePointBackupTab
        {
            get { return _isMSSharePointBackupTab; }
            set
            {
                base.SetProperty(ref this._isMSSharePointBackupTab, value, nameof(IsMSSharePointBackupTab));
            }

        }

        public bool IsMSSharePointRestoreTab
        {
            get { return _isMSSharePointRestoreTab; }
            set
            {
                base.SetProperty(ref this._isMSSharePointRestoreTab, value, nameof(IsMSSharePointRestoreTab));
            }

        }

        /// <summary>
        /// Creates the instance on the first read and returns that same object on later reads;
        /// because _instance is public and writable, assigning it changes what later reads return.
        /// </summary>
        public static MSSharePointControlViewModel GetInstance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MSSharePointControlViewModel();
                    return _instance;
                }
                else
                    return _instance;
            }
        }


        public MSSharePointServerBackupViewModel MSSharePointServerBackupVM { get; set; }
        public MSSharePointServerRestoreViewModel MSSharePointServerRestoreVM { get; set; }

        public RelayCommand ViewMSSharePointServerBackup { get; set; }
        public RelayCommand ViewMSSharePointServerRestore { get; set; }

        #endregion
        #region Constructor

        public MSSharePointControlViewModel()
        {
            this.MSSharePointServerBackupVM = new MSSharePointServerBackupViewModel();
            this.MSSharePointServerRestoreVM = new MSSharePointServerRestoreViewModel();
            this.ViewMSSharePointServerBackup = new RelayCommand(o => this.ViewMSSharePointServerBackupExecute(o), o => true);
            this.ViewMSSharePointServerRestore = new RelayCommand(o => this.ViewMSSharePointServerRestoreExecute(), o => true);
            // Only the backup flag is set here, so the backup tab starts selected but
            // ConfigureMSSharePointBackupSetControls is not called until the backup command runs.
            this.IsMSSharePointBackupTab = true;
        }

        #endregion

        private void ViewMSSharePointServerRestoreExecute()
        {
            this.IsMSSharePointBackupTab = false;
            this.IsMSSharePointRestoreTab = true;
            // The restore controls are reset on every switch to restore, with no in-progress
            // check.
            this.MSSharePointServerRestoreVM.ResetControls();
        }

        public void ViewMSSharePointServerBackupExecute(object o)
        {
            try
            {
                this.IsMSSharePointBackupTab = true;
                this.IsMSSharePointRestoreTab = false;

                // A running restore flips the flags back and returns before the backup controls
                // are configured.
                if (ViewModelService.Instance.CheckServerRestoreProgress())
                {
                    this.IsMSSharePointBackupTab = false;
                    this.IsMSSharePointRestoreTab = true;
                    return;
                }
                this.MSSharePointServerBackupVM.ConfigureMSSharePointBackupSetControls();
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the flags keep the values they had
                // when it was thrown.
                this.ObjUtil.Write_UITrace(("Error in MSSharePointControlViewModel.ViewMSSharePointServerBackupExecute: " + ex.Message.ToString()));
            }
        }
    }
}
