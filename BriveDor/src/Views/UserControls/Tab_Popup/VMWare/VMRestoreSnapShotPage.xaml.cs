/*
 * Snapshot restore page that opens a modal VmwSnapshotWindow whenever its VmSnapShotViewModel
 * raises OpenSnapShotWindowEvent, and returns the snapshot time. The dialog shares this page's
 * data context. Before the dialog opens, the handler fills in a missing date and formats
 * SnapShotDateTime. Afterwards it either refreshes that text or runs CloseSnapshotViewCommand,
 * depending on the view model's Close flag. The subscription follows the data context through
 * DataContextChanged, so only the current view model can open the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IDComponent.Utility;
using BriveDor.ViewModels.ServerBackup.VMWare;
using BriveDor.ViewModels.ViewModelServices;

namespace BriveDor.Views.UserControls.Tab_Popup.VMWare
{
    /// <summary>
    /// Interaction logic for VMRestoreSnapShotPage.xaml
    /// </summary>
    public partial class VMRestoreSnapShotPage : UserControl
    {
        public IDComponent.Utility.Util ObjUtil;
        public VMRestoreSnapShotPage()
        {
            InitializeComponent();
            DataContextChanged += RestoreSnapShotPage_DataContextChanged;
            // Built from the app data path, the application base directory and the current profile
            // name with special characters stripped.
            ObjUtil = new IDComponent.Utility.Util(Util.GetAppDataPath(), AppDomain.CurrentDomain.BaseDirectory, Util.StripSpecialChars(Util.GetCurrentProfilename()));
        }

        /// <summary>
        /// Moves the handler from the old view model to the new one; a null context or one of
        /// another type gets none.
        /// </summary>
        private void RestoreSnapShotPage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            VmSnapShotViewModel oldViewModel = e.OldValue as VmSnapShotViewModel;
            if (oldViewModel != null)
            {
                oldViewModel.OpenSnapShotWindowEvent -= RestoreOnlineMainPage_OpenSnapShotWindowEvent;
            }

            VmSnapShotViewModel newViewModel = e.NewValue as VmSnapShotViewModel;
            if (newViewModel != null)
            {
                newViewModel.OpenSnapShotWindowEvent += RestoreOnlineMainPage_OpenSnapShotWindowEvent;
            }
        }

        private DateTime RestoreOnlineMainPage_OpenSnapShotWindowEvent(DateTime? present)
        {
            DateTime dt;
            try
            {
                string writingTextFrom = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
                // DateTime.MinValue means no date has been chosen yet, so it is replaced by the
                // current time without milliseconds; for example 14:05:33.782 becomes 14:05:33.
                if (((VmSnapShotViewModel)this.DataContext).SelectedSnapshotDate == DateTime.MinValue)
                {
                    ((VmSnapShotViewModel)this.DataContext).SelectedSnapshotDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                }
                // The date is converted with the invariant culture and stored back before the
                // dialog reads it, and SnapShotDateTime is rebuilt through ConvertAndGetDateTime
                // with "g".
                dt = Convert.ToDateTime(((VmSnapShotViewModel)this.DataContext).SelectedSnapshotDate, System.Globalization.CultureInfo.InvariantCulture);
                ((VmSnapShotViewModel)this.DataContext).SelectedSnapshotDate = dt;
                ((VmSnapShotViewModel)this.DataContext).SnapShotDateTime = ViewModelService.Instance.ConvertAndGetDateTime(dt.ToFormattedString(), "g");
                var snapshotshowwindow = new VmwSnapshotWindow();
                snapshotshowwindow.DataContext = this.DataContext;
                snapshotshowwindow.Owner = Window.GetWindow(this);
                snapshotshowwindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                ((VmSnapShotViewModel)this.DataContext).snapshotclose = ((VmSnapShotViewModel)this.DataContext).Close = false;
                snapshotshowwindow.Owner.IsEnabled = false;
                // Close and snapshotclose were both set to false just before this, so once
                // ShowDialog returns, Close shows what happened while the dialog was open.
                snapshotshowwindow.ShowDialog();
                // If Close is still false, the selection is kept: the date is read again with the
                // current culture and the display text is refreshed. Otherwise the close command
                // runs and dt keeps its value from before the dialog.
                if (((VmSnapShotViewModel)this.DataContext).Close == false)
                {
                    dt = Convert.ToDateTime(((VmSnapShotViewModel)this.DataContext).SelectedSnapshotDate, System.Globalization.CultureInfo.CurrentCulture);
                    ((VmSnapShotViewModel)this.DataContext).SnapShotDateTime = ViewModelService.Instance.ConvertAndGetDateTime(dt.ToFormattedString(), "g");
                }
                else
                {
                    ((VmSnapShotViewModel)this.DataContext).CloseSnapshotViewCommand.Execute(this);
                }
                ((VmSnapShotViewModel)this.DataContext).snapshotclose = ((VmSnapShotViewModel)this.DataContext).Close;
                return dt;
            }
            catch (Exception)
            {
                // Any failure, such as a data context that is not a VmSnapShotViewModel, returns
                // the current time in whole seconds instead of raising an error.
                return (new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second));
            }
        }
    }
}
