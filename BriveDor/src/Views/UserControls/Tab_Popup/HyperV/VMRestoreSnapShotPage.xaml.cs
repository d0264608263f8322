/*
 * Opens the modal snapshot picker when its VmSnapShotViewModel asks for it. DataContextChanged
 * moves the OpenSnapShotWindowEvent handler from the old view model to the new one, so only the
 * current data context can trigger the window. The handler first seeds the selected date and shows
 * VMSnapshotWindow on the same data context. It then reads the Close flag that the window leaves
 * to decide whether to refresh the displayed date or run CloseSnapshotViewCommand, and returns a
 * date to the view model.
 */
namespace BriveDor.Views.UserControls.Tab_Popup.HyperV
{
    using IDComponent.Utility;
    using BriveDor.ViewModels.ServerBackup.VMWare;
    using BriveDor.ViewModels.ViewModelServices;
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for RestoreSnapShotPage.xaml
    /// </summary>
    public partial class VMRestoreSnapShotPage : UserControl
    {
        /// <summary>
        /// UI Util
        /// </summary>
        public IDComponent.Utility.Util ObjUtil;
        /// <summary>
        /// Constructor
        /// </summary>
        public VMRestoreSnapShotPage()
        {
            this.InitializeComponent();
            this.DataContextChanged += this.RestoreSnapShotPage_DataContextChanged;
            // The Util is built from the app data path, the application base directory and the
            // current profile name with special characters stripped.
            this.ObjUtil = new IDComponent.Utility.Util(IDComponent.Utility.Util.GetAppDataPath(), AppDomain.CurrentDomain.BaseDirectory, IDComponent.Utility.Util.StripSpecialChars(IDComponent.Utility.Util.GetCurrentProfilename()));
        }

        /// <summary>
        /// Invoked when Data context is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RestoreSnapShotPage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The old view model is unsubscribed before the new one is subscribed, so a replaced
            // view model can no longer open a window through this page. Values that are not
            // VmSnapShotViewModel are ignored by the as-casts.
            VmSnapShotViewModel oldViewModel = e.OldValue as VmSnapShotViewModel;
            if (oldViewModel != null)
            {
                oldViewModel.OpenSnapShotWindowEvent -= this.RestoreOnlineMainPage_OpenSnapShotWindowEvent;
            }

            VmSnapShotViewModel newViewModel = e.NewValue as VmSnapShotViewModel;
            if (newViewModel != null)
            {
                newViewModel.OpenSnapShotWindowEvent += this.RestoreOnlineMainPage_OpenSnapShotWindowEvent;
            }
        }

        /// <summary>
        /// Invoked to open snapshot window
        /// </summary>
        /// <returns></returns>
        private DateTime RestoreOnlineMainPage_OpenSnapShotWindowEvent(DateTime? present)
        {
            // Any exception makes the method return the current time truncated to whole seconds.
            // This includes a null DataContext or one of another type, which makes the casts yield
            // null.
            try
            {
                string dateFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
                // An unset date of DateTime.MinValue is replaced by the current time without its
                // milliseconds, so the picker opens on now. For example, 14:05:37.842 becomes
                // 14:05:37.
                if ((this.DataContext as VmSnapShotViewModel).SelectedSnapshotDate == DateTime.MinValue)
                {
                    (this.DataContext as VmSnapShotViewModel).SelectedSnapshotDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                }
                // The date is written back, and SnapShotDateTime is rebuilt from its formatted
                // string with the "g" pattern (short date plus short time) before the window
                // opens.
                DateTime variable = Convert.ToDateTime((this.DataContext as VmSnapShotViewModel).SelectedSnapshotDate, CultureInfo.InvariantCulture);
                (this.DataContext as VmSnapShotViewModel).SelectedSnapshotDate = variable;
                (this.DataContext as VmSnapShotViewModel).SnapShotDateTime = ViewModelService.Instance.ConvertAndGetDateTime(variable.ToFormattedString(), "g");

                // The window shares this page's DataContext, so the SelectedSnapshotDate and Close
                // values it changes are read back below after ShowDialog returns.
                VMSnapshotWindow secureKey = new VMSnapshotWindow();
                secureKey.DataContext = this.DataContext;
                secureKey.Owner = Window.GetWindow(this);
                secureKey.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                (this.DataContext as VmSnapShotViewModel).snapshotclose = (this.DataContext as VmSnapShotViewModel).Close = false;
                // Close and snapshotclose were just reset to false, so only the window decides the
                // outcome. ShowDialog blocks until the window closes.
                secureKey.Owner.IsEnabled = false;
                secureKey.ShowDialog();

                // Close still false means the window was confirmed through its submit button, so
                // the picked date is re-read and displayed. Close true means it was dismissed:
                // CloseSnapshotViewCommand runs, and variable keeps the date seeded before the
                // dialog opened.
                if (!(this.DataContext as VmSnapShotViewModel).Close)
                {
                    variable = Convert.ToDateTime((this.DataContext as VmSnapShotViewModel).SelectedSnapshotDate, CultureInfo.CurrentCulture);
                    (this.DataContext as VmSnapShotViewModel).SnapShotDateTime = ViewModelService.Instance.ConvertAndGetDateTime(variable.ToFormattedString(), "g");
                }
                else
                {
                    (this.DataContext as VmSnapShotViewModel).CloseSnapshotViewCommand.Execute(this);
                }
                (this.DataContext as VmSnapShotViewModel).snapshotclose = (this.DataContext as VmSnapShotViewModel).Close;
                // After this, snapshotclose equals Close. The returned value is the picked date on
                // confirmation, or the pre-dialog date on dismissal.
                return variable;
            }
            catch (Exception)
            {
                return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
            }
        }
    }
}
