/*
 * Hosts the snapshot restore page, which opens a modal snapshot picker whenever its
 * VmSnapShotViewModel raises OpenSnapShotWindowEvent. The data context change handler keeps that
 * event subscribed to whichever such view model is current. The event handler fills in a missing
 * date, shows the picker against the same data context, and returns the resulting date. On any
 * exception it returns the current time instead.
 */
namespace BriveDor.Views.UserControls.Tab_Popup.VMWare
{
    using IDComponent;
    using IDComponent.Utility;
    using BriveDor.ViewModels.ServerBackup.VMWare;
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using ViewModels.ViewModelServices;

    /// <summary>
    /// Interaction logic for VMRestoreSnaphotPage.xaml.
    /// </summary>
    public partial class VMRestoreSnapShotPage : UserControl
    {
        public Util ObjUtil;

        public VMRestoreSnapShotPage()
        {
            this.InitializeComponent();
            // Subscribing through DataContextChanged lets the event follow the context when it is
            // replaced after construction.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(this.RestoreSnapShotPage_DataContextChanged);
            this.ObjUtil = new Util(Util.GetAppDataPath(), AppDomain.CurrentDomain.BaseDirectory, Util.StripSpecialChars(Util.GetCurrentProfilename()));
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
                oldViewModel.OpenSnapShotWindowEvent -= new VmSnapShotViewModel.OpenSnapShotWindow(this.RestoreOnlineMainPage_OpenSnapShotWindowEvent);
            }

            VmSnapShotViewModel newViewModel = e.NewValue as VmSnapShotViewModel;
            if (newViewModel != null)
            {
                newViewModel.OpenSnapShotWindowEvent += new VmSnapShotViewModel.OpenSnapShotWindow(this.RestoreOnlineMainPage_OpenSnapShotWindowEvent);
            }
        }

        /// <summary>
        /// The present argument is never read; the result comes from the data context, so a context
        /// of any other type makes the cast throw.
        /// </summary>
        private DateTime RestoreOnlineMainPage_OpenSnapShotWindowEvent(DateTime? present)
        {
            try
            {
                var settime = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
                // DateTime.MinValue marks a date not yet chosen. The current time is then used
                // with milliseconds dropped, so 14:05:33.750 becomes 14:05:33.
                if (((VmSnapShotViewModel)this.DataContext).SelectedSnapshotDate == DateTime.MinValue)
                {
                    ((VmSnapShotViewModel)this.DataContext).SelectedSnapshotDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                }

                // Passing a DateTime to Convert.ToDateTime returns it unchanged. It is then
                // written back and shown in the short "g" date-time form.
                DateTime dtdate = Convert.ToDateTime(((VmSnapShotViewModel)this.DataContext).SelectedSnapshotDate, CultureInfo.InvariantCulture);
                ((VmSnapShotViewModel)this.DataContext).SelectedSnapshotDate = dtdate;
                ((VmSnapShotViewModel)this.DataContext).SnapShotDateTime = ViewModelService.Instance.ConvertAndGetDateTime(dtdate.ToFormattedString(), "g");
                VmwSnapshotWindow fod = new VmwSnapshotWindow
                {
                    DataContext = this.DataContext,
                    Owner = Window.GetWindow(this),
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };

                ((VmSnapShotViewModel)this.DataContext).Close = false;

                ((VmSnapShotViewModel)this.DataContext).snapshotclose = ((VmSnapShotViewModel)this.DataContext).Close;

                // Disables the owning window while the blocking modal picker is open. This method
                // does not enable it again.
                fod.Owner.IsEnabled = false;
                fod.ShowDialog();

                // If Close is still false, the date the picker left is kept and shown. Otherwise
                // the close command runs and the date from before the dialog is returned.
                if (!((VmSnapShotViewModel)this.DataContext).Close)
                {
                    dtdate = Convert.ToDateTime(((VmSnapShotViewModel)this.DataContext).SelectedSnapshotDate, CultureInfo.CurrentCulture);
                    ((VmSnapShotViewModel)this.DataContext).SnapShotDateTime = ViewModelService.Instance.ConvertAndGetDateTime(dtdate.ToFormattedString(), "g");
                }
                else
                {
                    ((VmSnapShotViewModel)this.DataContext).CloseSnapshotViewCommand.Execute(this);
                }

                ((VmSnapShotViewModel)this.DataContext).snapshotclose = ((VmSnapShotViewModel)this.DataContext).Close;

                return dtdate;
            }
            catch (Exception)
            {
                // This fallback is the current time cut to whole seconds.
                return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
            }
        }
    }
}
