using System;
using IDUserControlLib.ViewModels.Commands;

namespace BriveDor.ViewModels.ServerBackup.VMWare
{
    /// <summary>
    /// The snapshot header of the Hyper-V and VMware restore screens: the date the user picks to
    /// restore the VM as it was then, and the state of the snapshot view.
    /// </summary>
    public class VmSnapShotViewModel : BaseViewModels.BaseViewModel
    {
        /// <summary>Shows the date picker, starting from the present choice; returns the date picked.</summary>
        public delegate DateTime OpenSnapShotWindow(DateTime? present);

        public event OpenSnapShotWindow OpenSnapShotWindowEvent;

        private string snapShotDateTime;
        private bool isFetchedSnaphotHasData;
        private bool isSnapshotBackButtonEnabled;
        private bool isSnapshotChangeButtonEnabled = true;
        private bool isSnapshotViewVisible;

        /// <summary>The snapshot date that the listing asks for (set from the picker).</summary>
        public DateTime? startDate;

        /// <summary>True when the picker was closed without a date (Close is the same for the last window).</summary>
        public bool snapshotclose;

        public bool Close { get; set; }

        public DateTime SelectedSnapshotDate { get; set; }

        public RelayCommand CloseSnapshotViewCommand { get; set; }

        public VmSnapShotViewModel()
        {
            CloseSnapshotViewCommand = new RelayCommand(o => CloseSnapshotView(), o => true);
        }

        public string SnapShotDateTime
        {
            get { return snapShotDateTime; }
            set { SetProperty(ref snapShotDateTime, value); }
        }

        public bool IsFetchedSnaphotHasData
        {
            get { return isFetchedSnaphotHasData; }
            set { SetProperty(ref isFetchedSnaphotHasData, value); }
        }

        public bool IsSnapshotBackButtonEnabled
        {
            get { return isSnapshotBackButtonEnabled; }
            set { SetProperty(ref isSnapshotBackButtonEnabled, value); }
        }

        public bool IsSnapshotChangeButtonEnabled
        {
            get { return isSnapshotChangeButtonEnabled; }
            set { SetProperty(ref isSnapshotChangeButtonEnabled, value); }
        }

        public bool IsSnapshotViewVisible
        {
            get { return isSnapshotViewVisible; }
            set { SetProperty(ref isSnapshotViewVisible, value); }
        }

        /// <summary>
        /// Lets the user pick the snapshot date; returns true when the picker was closed without
        /// one (the restore screen then stays on the latest data).
        /// </summary>
        public bool OpenSnapShotsView()
        {
            if (OpenSnapShotWindowEvent != null)
            {
                DateTime picked = OpenSnapShotWindowEvent(startDate);
                if (!snapshotclose)
                {
                    startDate = picked;
                }
            }
            return snapshotclose;
        }

        private void CloseSnapshotView()
        {
            IsSnapshotViewVisible = false;
            IsSnapshotBackButtonEnabled = false;
            SnapShotDateTime = string.Empty;
            startDate = null;
        }
    }
}
