using IDComponent.Utility;
using BriveDor.Views.Windows.Login;
using BriveDorThemes;
using BriveDor.ViewModels;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.ViewModelServices;
using BriveDor.Views.UserPreferences;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BriveDor
{
    /// <summary>
    /// Shell.xaml 的交互逻辑
    /// </summary>
    public partial class Shell : Window
    {

        /// <summary>
        /// Main view model
        /// </summary>
        readonly ShellViewModel viewModel;

        private readonly SynchronizationContext _syncContext;

        public static readonly DependencyProperty IconSourceProperty = DependencyProperty.RegisterAttached("IconSource", typeof(DrawingImage), typeof(Shell), new FrameworkPropertyMetadata());

        public static readonly DependencyProperty IconSourceSelectedProperty = DependencyProperty.RegisterAttached("IconSourceSelected", typeof(DrawingImage), typeof(Shell), new FrameworkPropertyMetadata());

        /// <summary>
        /// An element with no width set gets 25.
        /// </summary>
        public static readonly DependencyProperty IconWidthProperty = DependencyProperty.RegisterAttached("IconWidth", typeof(double), typeof(Shell), new PropertyMetadata(25d));

        /// <summary>
        /// Stretch property for icon if icon is image source of svg
        /// </summary>
        public static readonly DependencyProperty IconStretchProperty = DependencyProperty.Register("IconStretch", typeof(Stretch), typeof(Shell), new FrameworkPropertyMetadata(Stretch.None, FrameworkPropertyMetadataOptions.AffectsRender));

        public Shell()
        {
            InitializeComponent();
            viewModel = ShellViewModel.Instance(App.CommandLineArgs);
            DataContext = viewModel;
            // Thin clients keep the window's default size and position, although ApplicationClose
            // still saves them.
            if (!Util.IsThinClient)
            {
                var config = new UserPreferences();
                Height = config.WindowHeight;
                Width = config.WindowWidth;
                Top = config.WindowTop;
                Left = config.WindowLeft;
                WindowState = config.WindowState;
            }
            // Removing before adding leaves at most one copy of this window's handler on the
            // event.
            viewModel.LaunchAdoptPC -= new LaunchWindowHandler(LaunchAdoptPCWindow);
            viewModel.NormalizeWindowEvent += ViewModel_NormalizeWindowEvent;
            viewModel.OTPWindowOpenReceived += ViewModel_OTPWindowOpenRecieved;
            viewModel.LaunchAdoptPC += new LaunchWindowHandler(LaunchAdoptPCWindow);
            viewModel.ShellWindow = this;
            ViewModelService.Instance.LogoutUser += new ViewModelService.LogoutUserHandler(ApplicationLogoutHandler);
            ViewModelService.Instance.IsLastSelectBackupClickRaised += ViewModel_IsLastSelectBackupClickRaised;
            ViewModelService.Instance.IsActivityLogUpdateRequestRaised += ViewModelService_IsActivityLogUpdateRequestRaised;
            // Captured in the constructor, which runs on the UI thread, so later Send calls reach
            // that thread.
            _syncContext = SynchronizationContext.Current;
            // Passing true makes this run even when a child control has already marked the mouse
            // event handled.
            AddHandler(PreviewMouseDownEvent, new MouseButtonEventHandler(HandleGlobalMouseDown), true);
            LoadImagesForCoBranding();
            // The view model can close the profile popup through this delegate, which also enables
            // the shell again.
            this.viewModel.CloseProfilePopup = this.PopupUser_Closed;
            ThemeManager.Instance.ApplyThemeToWindow(this);
        }
        private void HandleGlobalMouseDown(object sender, MouseButtonEventArgs e)
        {
            //Hides checkmark when click outside controls
            if (ViewModelService.Instance.IsBackUpVisualCueVisible && viewModel.IsBackupTabSelected)
            {
                // Each cue is hidden only while its own tab is selected.
                ViewModelService.Instance.IsBackUpVisualCueVisible = false;
            }
            if (ViewModelService.Instance.IsRestoreVisualCueVisible && viewModel.IsRestoreTabSelected)
            {
                ViewModelService.Instance.IsRestoreVisualCueVisible = false;
            }
        }
        /// <summary>
        /// Restoring the window
        /// </summary>
        private void ViewModel_NormalizeWindowEvent()
        {
            // Send runs RestoreWindow on the UI thread captured in the constructor and blocks the
            // raising thread until it finishes, so the event can be raised from a worker thread.
            _syncContext.Send(x => { RestoreWindow(); }, null);
        }

        private void ViewModel_IsLastSelectBackupClickRaised()
        {
            activityLogCtrl.IsLastUpdateSelected = ViewModelService.Instance.IsLastSelectBackupClicked;
        }

        private void ViewModelService_IsActivityLogUpdateRequestRaised()
        {
            // BeginInvoke queues the work without blocking the raiser, so the flag is read when
            // the work runs, not when the event was raised.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                activityLogCtrl.IsUpdateRequested = ViewModelService.Instance.IsActivityLogUpdateRequested;
            }));
        }

        /// <summary>
        /// Trigger this mtd to invoke OTP window
        /// </summary>
        /// <param name="mailid"></param>
        /// <param name="OTPType"></param>
        /// <returns></returns>
        private bool ViewModel_OTPWindowOpenRecieved(string mailid, string OTPType)
        {
            bool _status = false;
            // Send blocks until OtpWindowDialog returns, which happens only after the modal dialog
            // closes, so _status holds the user's result when it is returned to the view model.
            _syncContext.Send(x => { _status = OtpWindowDialog(mailid, OTPType); }, null);
            return _status;
        }

        /// <summary>
        /// OTP window instance crreation
        /// </summary>
        /// <param name="mailid"></param>
        /// <param name="OTPType"></param>
        /// <returns></returns>
        private bool OtpWindowDialog(string mailid, string OTPType)
        {
            OTPVerifyWindow OTPVerifyWindow = new OTPVerifyWindow(mailid, OTPType);
            OTPVerifyWindow.Owner = this;
            // The shell stays disabled while the modal dialog is open; this method does not enable
            // it again.
            this.IsEnabled = false;
            OTPVerifyWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            OTPVerifyWindow.ShowDialog();
            // Read after ShowDialog returns, when the dialog has already closed.
            return OTPVerifyWindow._status;
        }

        /// <summary>
        /// Restoring the window
        /// </summary>
        private void RestoreWindow()
        {
            // Only a minimized window is changed; a maximized one keeps its state.
            if (mainShell.WindowState == WindowState.Minimized)
            {
                mainShell.WindowState = WindowState.Normal;
            }
        }

        public static DrawingImage GetIconSource(UIElement target)
        {
            return (DrawingImage)target.GetValue(IconSourceProperty);
        }

        public static void SetIconSource(UIElement target, DrawingImage value)
        {
            target.SetValue(IconSourceProperty, value);
        }

        public DrawingImage IconSource
        {
            get { return (DrawingImage)GetValue(IconSourceProperty); }
            set { SetValue(IconSourceProperty, value); }
        }

        /// <summary>
        /// attached property for selecting image source when using with button
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static DrawingImage GetIconSourceSelected(UIElement target)
        {
            return (DrawingImage)target.GetValue(IconSourceSelectedProperty);
        }

        public static void SetIconSourceSelected(UIElement target, DrawingImage value)
        {
            target.SetValue(IconSourceSelectedProperty, value);
        }

        public DrawingImage IconSourceSelected
        {
            get { return (DrawingImage)GetValue(IconSourceSelectedProperty); }
            set { SetValue(IconSourceSelectedProperty, value); }
        }

        /// <summary>
        /// Setting Iconsize
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static double GetIconWidth(UIElement element)
        {
            return (double)element.GetValue(IconWidthProperty);
        }

        public static void SetIconWidth(UIElement element, double value)
        {
            element.SetValue(IconWidthProperty, value);
        }

        //Setting Stretch type
        public static Stretch GetIconStretch(UIElement target)
        {
            return (Stretch)target.GetValue(IconStretchProperty);
        }

        public static void SetIconStretch(UIElement target, Stretch value)
        {
            target.SetValue(IconStretchProperty, value);
        }

        public Stretch IconStretch
        {

            get
            {
                return (Stretch)GetValue(IconStretchProperty);
            }
            set
            {
                SetValue(IconStretchProperty, value);
            }
        }

        /// <summary>
        /// Handler for opening Adopt PC window
        /// </summary>
        /// <param name="windowViewModel"></param>
        private void LaunchAdoptPCWindow(BaseViewModel windowViewModel)
        {
            Client.Utility.GlobalOperation global = new Client.Utility.GlobalOperation();
            // Created before the try block so the catch block can write the trace.
            Util objUtil = new Util(global.sLogPath, global.sEXEPath, Util.StripSpecialChars(Util.GetCurrentProfilename()));
            try
            {
                if (null == windowViewModel)
                {
                    throw new ArgumentNullException("windowViewModel");
                }
                // Invoke blocks the caller until the dialog is closed and carries any exception
                // back to this try block.
                Dispatcher.Invoke(() =>
                {
                    AdoptPC adoptPC = new AdoptPC();
                    adoptPC.DataContext = windowViewModel;
                    adoptPC.Owner = this;
                    this.IsEnabled = false;
                    BriveDor.ViewModels.LoginProcess.AdoptPC.AdoptPCWindowViewModel adoptPCWindow = windowViewModel as BriveDor.ViewModels.LoginProcess.AdoptPC.AdoptPCWindowViewModel;
                    // Lets the view model close the dialog by raising its Close event.
                    adoptPCWindow.Close += adoptPC.Close;
                    adoptPC.ShowDialog();
                });
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("LaunchAdoptPCWindow: " + ex.StackTrace);
                // After logging, the exception is rethrown so the caller still sees the failure,
                // including the null-argument case above.
                throw;
            }
        }


        /// <summary>
        /// extra cleanup before  closing of mainshell
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainShell_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                if (sender == null)
                {
                    //Treeview control fires closing event with null sender even user does not click on close button, notice that.            
                    this.ApplicationClose();
                }

                ApplicationClose applicationClose = new ApplicationClose();
                if (applicationClose.ApplicationExit())
                {
                    applicationClose.ApplicationCloseFunc();
                    // On success ApplicationClose kills the process, so control does not come back
                    // here.
                    this.ApplicationClose();
                }
                else
                {
                    // Cancelling keeps the window open when the user does not confirm the exit.
                    e.Cancel = true;
                }
            }
            catch (Exception)
            {
                
            }
        }


       private void ApplicationClose()
        {
            try
            {
                UserPreferences app = new UserPreferences();
                app.WindowHeight = Height;
                app.WindowWidth = Width;
                app.WindowTop = Top;
                app.WindowLeft = Left;
                app.WindowState = WindowState;
                app.StartUpLocation = WindowStartupLocation;
                app.Save();
                // Kill ends the process at once and no later code or shutdown handler runs, so the
                // preferences must be saved before it.
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception)
            {
                
            }
        }
        
        /// <summary>
        /// Event related to profile popup
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PopupUser_Opened(object sender, EventArgs e)
        {
            // The shell is disabled while the profile popup is open; PopupUser_Closed enables it
            // again.
            IsEnabled = false;
            popupUser.IsOpen = true;
        }
        private void PopupUser_Closed(object sender, EventArgs e)
        {
            IsEnabled = true;
            popupUser.IsOpen = false;
        }

        /// <summary>
        /// Closing pop up window when mouse is clicked on the outer window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mainShell_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (helpButton.IsChecked == true)
            {
                helpButton.IsChecked = false;
            }

            if (this.viewModel.IsServerPopupVisible)
            {
                this.viewModel.IsServerPopupVisible = false;
            }

            //When triggering popup window
            if (aelmeRaButton.IsChecked == true)
            {
                aelmeRaButton.IsChecked = false;
            }
        }

        /// <summary>
        /// Used to don't close Help popup window when mouse is clicked on the popup window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HelpTabPopup_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops it from bubbling to mainShell_MouseDown, which would
            // uncheck the help button and close the popup.
            e.Handled = true;
        }

        /// <summary>
        /// Load product specific images if specified in registry for Co-branded products
        /// </summary>
        private void LoadImagesForCoBranding()
        {
            if (Util.IsCoBrandProduct)
            {
                this.Title = Util.ProductName;

                string sPathToExe = new Client.Utility.GlobalOperation().sEXEPath;
                string sPathToMainLogo = @"images\main_logo.png";
                // Both images are looked for in an images folder under the executable's folder.
                string sPathToNewLogo = System.IO.Path.Combine(sPathToExe, sPathToMainLogo);
                // When a file is absent, the default logo or icon stays in place.
                if (File.Exists(sPathToNewLogo))
                {
                    // Replaces the application-wide resource, so elements that look up this key
                    // dynamically show the reseller's logo.
                    System.Windows.Application.Current.Resources["BriveDor_Logo_ColorDrawingImage"] = new BitmapImage(new Uri(sPathToNewLogo));
                }

                string sPathToIcon = @"images\form_icon.ico";
                string sPathToNewIcon = System.IO.Path.Combine(sPathToExe, sPathToIcon);
                if (File.Exists(sPathToNewIcon))
                {
                    BitmapImage newMainLogo = new BitmapImage(new Uri(sPathToNewIcon));
                    this.Icon = newMainLogo;
                }
            }
        }
        /// <summary>
        /// Starts the search by pressing enter key in the search box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    viewModel.SearchCommand.Execute(null);
                    Keyboard.ClearFocus(); 
                }
                // Every key is marked handled here, not only Return.
                e.Handled = true;
            }
            catch (Exception)
            {
                
            }
        }
        /// <summary>
        /// Closing the popup only when esc key press
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mainShell_KeyDown(object sender, KeyEventArgs e)
        {
            // && binds tighter than ||, so this is true when Escape is pressed and any one of the
            // three buttons is checked.
            if (e.Key == Key.Escape && helpButton.IsChecked == true || (e.Key == Key.Escape && serverButton.IsChecked == true || (e.Key == Key.Escape && aelmeRaButton.IsChecked == true)))
            {
                // mainShell_MouseDown reads neither argument, so nulls are passed.
                mainShell_MouseDown(null, null);
            }
            
        }
        /// <summary>
        ///  To Unable to click on The Visual cue Mark in BackUp.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BackupSolidEllipse_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //Usage of ellipse: when mouse left unup on ellipse of tab, make the tab to be selected only
                //So there is no need for mouse down.
                viewModel.IsBackupTabSelected = true;
            }
            catch { }
        }
        /// <summary>
        /// Used to implement Restore module
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Restoresolidellipse_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Releasing the mouse on the ellipse only selects the Restore tab.
                viewModel.IsRestoreTabSelected = true;
            }
            catch { }
        }
        /// <summary>
        /// To close the profile pop up.
        /// if we clicked on User name twice immediately next to another, results in pop up one after another if not closed properly.
        /// </summary>
        /// <param name="isDeleted"></param>
        private void ApplicationLogoutHandler(bool isDeleted)
        {
            // Queued to the UI thread, so the logout event can be raised from any thread.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                popupUser.IsOpen = false;
                this.IsEnabled = true;
            }));
        }

        //To check/uncheck help button on the click of help
        private void helpButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //RadioButton cannot get unchecked in the xaml
                helpButton.IsChecked = !helpButton.IsChecked;
            }
            catch { }
        }
    }
}
