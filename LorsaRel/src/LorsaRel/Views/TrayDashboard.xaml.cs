/*
 * Code-behind for the window that owns the notification-area icon. The constructor builds a
 * TrayViewModel from the last command-line argument, hooks the view model and service events, and
 * sets the first icon. It then sets ImageIndex to 15, which the PropertyChanged handler maps to an
 * icon. Icon mouse events are sent to view-model commands, and a single left click is delayed 500
 * ms so that a double click can cancel it. Theme changes copy the application's dictionaries into
 * the context menu, and the close event removes the icon. Co-brand builds load their status icons
 * from an images folder beside the executable instead of embedded resources.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using H.NotifyIcon;
using System.Threading.Tasks;
using System.ComponentModel;
using IDComponent.Utility;
using IDComponent;
using LorsaRel.View_Models;
using System.ServiceProcess;
using LorsaRel.ViewModels.ResourceDictionary;
using System.Windows.Resources;
using System.Windows.Media;
using BriveDorThemes;
using System.Windows.Threading;

namespace LorsaRel.Views
{
    /// <summary>
    /// Interaction logic for TrayDashboard.xaml
    /// </summary>
    public partial class TrayDashboard : System.Windows.Window
    {
        #region Constructor

        public TrayDashboard()
        {
            InitializeComponent();

            var GetTrayArgs = System.Environment.GetCommandLineArgs();
            // GetCommandLineArgs includes the program path as its first element, so with no
            // arguments uName is the executable path, not a user name.
            var uName = GetTrayArgs[GetTrayArgs.Length - 1];

            // Balloon requests come through the shared TrayViewModelService instance rather than
            // through this window's view model.
            TrayViewModelService.Instance.ShowBalloonEvent += Vm_ShowBalloonEvent;
            vm = new LorsaRel.ViewModels.TrayViewModel(uName);

            this.DataContext = vm;

            vm.PropertyChanged += Vm_PropertyChanged;

            try
            {
                var cobrandproduct = Util.IsCoBrandProduct;
                // The default icon is an embedded pack resource set through IconSource. The
                // co-brand icon is a file beside the executable, which System.Drawing.Icon needs
                // as a file path. If loading fails, the exception is ignored and the icon is not
                // set here.
                var sourcePath = !cobrandproduct ? "pack://application:,,,/id_tray;component/Views/Resources/TrayImages/tray_icon.ico"
                    : System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"images/tray_icon.ico");
                
                if (!cobrandproduct)
                {
                    myNotifyIcon.IconSource = new BitmapImage(new Uri(sourcePath));
                }
                else
                {
                    myNotifyIcon.Icon = new System.Drawing.Icon(sourcePath);
                }
            }
            catch (Exception)
            {
            }

            // Set after PropertyChanged is hooked, so the change handler can act on it; 15 is the
            // switch case for the plain tray icon.
            vm.ImageIndex = 15;
            vm.CloseAppEvent += Vm_CloseAppEvent;
            SubscribeTaskBarIconEvents(vm);
            ThemeManager.Instance.ThemeChanged += Instance_ThemeChanged;

        }

        /// <summary>
        /// Empties the menu's own resources and copies in the dictionaries the application
        /// currently merges, so resource lookups in the menu use the newly applied theme. The menu
        /// items are then redrawn.
        /// </summary>
        private void Instance_ThemeChanged(Themes currTheme)
        {
            trayContextMenu.Resources.Clear();
            trayContextMenu.Resources.MergedDictionaries.Clear();
            foreach(var resource in Application.Current.Resources.MergedDictionaries)
            {
                trayContextMenu.Resources.MergedDictionaries.Add(resource);
            }
            InvalidateMenuItems(trayContextMenu.Items);
        }

        /// <summary>
        /// Hides the icon and then disposes it, which removes it from the notification area when
        /// the view model asks the app to close.
        /// </summary>
        private void Vm_CloseAppEvent()
        {
            try
            {
                myNotifyIcon.Visibility = Visibility.Collapsed;
                myNotifyIcon.Dispose();
            }
            catch(Exception)
            {

            }
        }

        #endregion

        #region Variables

        /// <summary>
        /// Created once in the constructor and shared by every event handler and icon callback in
        /// this window.
        /// </summary>
        LorsaRel.ViewModels.TrayViewModel vm;
        /// <summary>
        /// Set by a double click so that the delayed single-click actions already waiting are
        /// skipped; cleared only when no click is left waiting.
        /// </summary>
        bool isDoubleClick;
        /// <summary>
        /// Number of left clicks still inside their 500 ms wait. It is changed only on the UI
        /// thread because each continuation runs on the captured synchronization context.
        /// </summary>
        int pendingLeftClicks;

        #endregion

        #region Functions

        /// <summary>
        /// Each icon event is forwarded to a view-model command with a null parameter. The lambdas
        /// capture trayViewModel, so the commands passed in at subscription time stay in use.
        /// </summary>
        private void SubscribeTaskBarIconEvents(LorsaRel.ViewModels.TrayViewModel trayViewModel)
        {
            try
            {
                this.myNotifyIcon.TrayBalloonTipClicked += (s, e) => { trayViewModel.OnTrayBalloonTipClicked.Execute(null); };  // Click Handler for BalloonTip
                this.myNotifyIcon.TrayContextMenuOpen += (s, e) => { trayViewModel.ContextMenuOpen.Execute(null); };
                // Thin clients get no double-click handler, so isDoubleClick is never set and
                // every left click runs the single-click command after the delay.
                if (!IDComponent.Utility.Util.IsThinClient)
                {
                    this.myNotifyIcon.TrayMouseDoubleClick += (s, e) =>
                    {
                        isDoubleClick = true;
                        trayViewModel.TrayMouseDoubleClickCommand.Execute(null);
                    };
                }
                this.myNotifyIcon.TrayMouseMove += (s, e) => { trayViewModel.OnMouseMove.Execute(null); };

                this.myNotifyIcon.TrayLeftMouseUp += (s, e) =>
                {
#pragma warning disable CS4014
                    // Double-click trace: the first release makes the count 1, then the double
                    // click sets the flag and the second release makes the count 2. After 500 ms
                    // the first continuation drops the count to 1 and skips the command, and the
                    // second drops it to 0, skips the command and clears the flag. A lone click
                    // drops the count from 1 to 0 and runs the command.
                    pendingLeftClicks++;
                    Task.Delay(500).ContinueWith(t =>
                    {
                        pendingLeftClicks--;
                        if (!isDoubleClick)
                        {
                            trayViewModel.TrayLeftMouseUpCommand.Execute(null);
                        }
                        // The flag is cleared once no click is still waiting, so the next single
                        // click is not suppressed.
                        if (pendingLeftClicks == 0)
                        {
                            isDoubleClick = false;
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext()); ;
#pragma warning restore CS4014
                };
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Resets the service's icon index to the normal tray value and then shows the title and
        /// message as an Info balloon on the tray icon.
        /// </summary>
        void Vm_ShowBalloonEvent(string title, string message)
        {
            try
            {
                TrayViewModelService.Instance.TrayIconIndexValue = TrayViewModelService.TrayIconIndex.tray;
                myNotifyIcon.ShowBalloonTip(title, message, BalloonIcon.Info);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Expects the sender to be a Grid whose DataContext is a RecentFileViewModel, and opens
        /// that entry's FullPath. For any other sender or context, the null checks make it do
        /// nothing.
        /// </summary>
        private void TextBlock_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Grid grid = sender as Grid;
            var recentFileViewModel = grid?.DataContext as LorsaRel.ViewModels.RecentFileViewModel;
            recentFileViewModel?.OpenFileCommand.Execute(recentFileViewModel.FullPath);
        }

        /// <summary>
        /// Maps ImageIndex to an icon: 0 to 4 are the sync_tray _dis frames, 5 to 9 are the plain
        /// sync_tray frames, and 15 to 18 are the status icons. Example: 7 selects sync_tray03.ico.
        /// Values 10 to 14, values above 18 and negative values leave iconPath empty, so the
        /// current icon stays. Other property names are ignored.
        /// </summary>
        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "ImageIndex")
                {
                    string path = AppDomain.CurrentDomain.BaseDirectory;
                    // The base directory is changed to forward slashes because it is joined with
                    // the images/ relative paths used by the co-brand cases.
                    path = path.Replace(@"\", "/");

                    bool cobrandproduct = Util.IsCoBrandProduct;

                    TaskbarIcon tb = myNotifyIcon;
                    string iconPath = "";
                    switch (vm.ImageIndex)
                    {
                        case 0:
                            iconPath = "pack://application:,,,/id_tray;component/Views/Resources/TrayImages/sync_tray01_dis.ico";
                            break;
                        case 1:
                            iconPath = "pack://application:,,,/id_tray;component/Views/Resources/TrayImages/sync_tray02_dis.ico";
                            break;
                        case 2:
                            iconPath = "pack://application:,,,/id_tray;component/Views/Resources/TrayImages/sync_tray03_dis.ico";
                            break;
                        case 3:
                            iconPath = "pack://application:,,,/id_tray;component/Views/Resources/TrayImages/sync_tray04_dis.ico";
                            break;
                        case 4:
                            iconPath = "pack://application:,,,/id_tray;component/Views/Resources/TrayImages/sync_tray05_dis.ico";
                            break;
                        case 5:
                            iconPath = "pack://application:,,,/id_tray;component/Views/Resources/TrayImages/sync_tray01.ico";
                            break;
                        case 6:
                            iconPath = "pack://application:,,,/id_tray;component/Views/Resources/TrayImages/sync_tray02.ico";
                            break;
                        case 7:
                            iconPath = "pack://application:,,,/id_tray;component/Views/Resources/TrayImages/sync_tray03.ico";
                            break;
                        case 8:
                            iconPath = "pack://application:,,,/id_tray;component/Views/Resources/TrayImages/sync_tray04.ico";
                            break;
                        case 9:
                            iconPath = "pack://application:,,,/id_tray;component/Views/Resources/TrayImages/sync_tray05.ico";
                            break;
                        case 15:
                            iconPath = !cobrandproduct ? "pack://application:,,,/id_tray;component/Views/Resources/TrayImages/tray_icon.ico"
                                : System.IO.Path.Combine(path, @"images/tray_icon.ico").Replace(@"/", @"/");
                            break;
                        case 16:
                            iconPath = !cobrandproduct ? "pack://application:,,,/id_tray;component/Views/Resources/TrayImages/tray_icon_dis.ico"
                                : System.IO.Path.Combine(path, @"images/tray_icon_dis.ico").Replace(@"/", @"/");
                            break;
                        case 17:
                            iconPath = !cobrandproduct ? "pack://application:,,,/id_tray;component/Views/Resources/TrayImages/tray_quotafull.ico"
                                : System.IO.Path.Combine(path, @"images/tray_quotafull.ico").Replace(@"/", @"/");
                            break;
                        case 18:
                            iconPath = !cobrandproduct ? "pack://application:,,,/id_tray;component/Views/Resources/TrayImages/tray_quotafull_dis.ico"
                                : System.IO.Path.Combine(path, @"images/tray_quotafull_dis.ico").Replace(@"/", @"/");
                            break;
                    }

                    if (!string.IsNullOrEmpty(iconPath))
                    {
                        // Indexes below 15 are always embedded pack URIs, so IconSource is used.
                        // Co-brand status icons are file paths loaded as System.Drawing.Icon.
                        if (vm.ImageIndex < 15)
                        {
                            // The update is queued on the application dispatcher, so the change
                            // can be raised from any thread and the icon is still set on the UI
                            // thread; it takes effect after this handler returns.
                            Application.Current.Dispatcher.BeginInvoke(new Action(() => { tb.IconSource = new BitmapImage(new Uri(iconPath)); }));
                        }
                        else if (vm.ImageIndex >= 15)
                        {
                            if (!cobrandproduct)
                            {
                                Application.Current.Dispatcher.BeginInvoke(new Action(() => { tb.IconSource = new BitmapImage(new Uri(iconPath)); }));
                            }
                            else
                            {
                                Application.Current.Dispatcher.BeginInvoke(new Action(() => { tb.Icon = new System.Drawing.Icon(iconPath); }));
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Finds the SubMenuBorder element in the menu item's template and gives it no border and a
        /// transparent background. If the template has no element with that name, the item is left
        /// as it is.
        /// </summary>
        private void MenuItem_Loaded(object sender, EventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            var SubMenuBorder = mi.Template.FindName("SubMenuBorder", mi) as Border;
            if (SubMenuBorder != null)
            {
                SubMenuBorder.BorderThickness = new Thickness(0);
                SubMenuBorder.Background = Brushes.Transparent;
            }
        }

        /// <summary>
        /// Walks the menu tree depth first and redraws every MenuItem at every level. Entries that
        /// are not MenuItems, such as separators, are skipped but still counted by the loop, and
        /// the menu itself is redrawn inside the loop.
        /// </summary>
        private void InvalidateMenuItems(ItemCollection items)
        {
            foreach (Object o in items)
            {
                var menuItem = o as MenuItem;
                if(menuItem != null)
                {
                    menuItem.InvalidateVisual();
                    if(menuItem.HasItems)
                    {
                        InvalidateMenuItems(menuItem.Items);
                    }
                }
              this.trayContextMenu.InvalidateVisual();
            }
        }
        #endregion
    }

}
