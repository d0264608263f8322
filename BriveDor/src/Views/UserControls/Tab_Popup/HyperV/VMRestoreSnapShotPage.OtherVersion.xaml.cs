/*
 * Lets the user pick a snapshot date in a modal VMSnapshotWindow for whichever VmSnapShotViewModel
 * is the DataContext. The page keeps its handler on OpenSnapShotWindowEvent of the current view
 * model only, and moves it on each DataContext change. The handler defaults and normalises
 * SelectedSnapshotDate, then shows the dialog over the same DataContext. Afterwards it either
 * refreshes SnapShotDateTime or runs CloseSnapshotViewCommand, depending on the view model's Close
 * flag. It returns the selected date, or the current time to the second if any step throws.
 */
using IDComponent.Utility;
using BriveDor.ViewModels.ServerBackup.Hyperv;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using BriveDor.ViewModels.ViewModelServices;

namespace BriveDor.Views.UserControls.Tab_Popup.HyperV
{
    /// <summary>
    /// Interaction logic for VMRestoreSnapShotPage.xaml
    /// </summary>
    public partial class VMRestoreSnapShotPage : UserControl
    {

        #region Public Fields

        public Util ObjUtil;

        #endregion Public Fields

        #region Public Constructors

        public VMRestoreSnapShotPage()
        {
            this.InitializeComponent();
            // Every later DataContext change goes through this handler, which moves the event
            // subscription to the new view model.
            this.DataContextChanged += RestoreSnapShotPage_DataContextChanged;
            ObjUtil = new Util(Util.GetAppDataPath(), AppDomain.CurrentDomain.BaseDirectory, Util.StripSpecialChars(Util.GetCurrentProfilename()));

        }

        #endregion Public Constructors

        #region Private Methods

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

        /// <summary>
        /// Returns the date read back from the view model. The casts need a VmSnapShotViewModel
        /// DataContext, and a failed cast lands in the catch.
        /// </summary>
        private DateTime RestoreOnlineMainPage_OpenSnapShotWindowEvent(DateTime? present)
        {
            DateTime dateTime;

            try
            {
                string time = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
                // An unset date (DateTime.MinValue) becomes now truncated to whole seconds, e.g.
                // 14:05:37.842 becomes 14:05:37.
                if (((VmSnapShotViewModel)this.DataContext).SelectedSnapshotDate == DateTime.MinValue)
                {
                    ((VmSnapShotViewModel)this.DataContext).SelectedSnapshotDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                }
                dateTime = Convert.ToDateTime(((VmSnapShotViewModel)this.DataContext).SelectedSnapshotDate, CultureInfo.InvariantCulture);
                ((VmSnapShotViewModel)this.DataContext).SelectedSnapshotDate = dateTime;
                ((VmSnapShotViewModel)this.DataContext).SnapShotDateTime = ViewModelService.Instance.ConvertAndGetDateTime($"{dateTime.ToFormattedString()}");

                
                VMSnapshotWindow snapWin = new VMSnapshotWindow();
              
                // Sharing the DataContext lets the dialog change SelectedSnapshotDate and Close on
                // the same view model that is read back below.
                snapWin.DataContext = this.DataContext;
                snapWin.Owner = Window.GetWindow(this);
                snapWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                ((VmSnapShotViewModel)this.DataContext).snapshotclose = ((VmSnapShotViewModel)this.DataContext).Close = false;
                snapWin.Owner.IsEnabled = false;        // to disable main window
            
                // Blocks until the dialog closes. Close was reset to false just above, so a true
                // value here means it was set while the dialog was open.
                snapWin.ShowDialog();
                if(!((VmSnapShotViewModel)this.DataContext).Close)
                {
                    // This path converts with the current culture, whereas the earlier
                    // normalisation used the invariant culture.
                    dateTime = Convert.ToDateTime(((VmSnapShotViewModel)this.DataContext).SelectedSnapshotDate, CultureInfo.CurrentCulture);
                    ((VmSnapShotViewModel)this.DataContext).SnapShotDateTime = ViewModelService.Instance.ConvertAndGetDateTime($"{dateTime.ToFormattedString()}");
                }
                else
                {
                    ((VmSnapShotViewModel)this.DataContext).CloseSnapshotViewCommand.Execute(this);
                }
                ((VmSnapShotViewModel)this.DataContext).snapshotclose = ((VmSnapShotViewModel)this.DataContext).Close;


            }
            catch (Exception )
            {
                // Any failure above returns now truncated to whole seconds. View model properties
                // set before the failure keep their new values.
                dateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
            }

            return dateTime;
        }

        #endregion Private Methods
    }
}
