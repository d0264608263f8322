/*
 * Presents a drive and folder tree whose behaviour comes from a DriveBrowseViewModel given this
 * window. The tree control binds to a one-element collection holding a root
 * DirectoryNodeViewModel, while the rest of the window binds to the view model. The model's close
 * event stores a status flag and closes the window, and its tree-modification event scrolls the
 * tree further down. FocusItem and FindScrollViewer walk the visual tree to find a matching tree
 * item or the first scroll viewer.
 */
using BriveDor.ViewModels.Backup;
using IDUserControlLib.ViewModels.FolderSelection;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BriveDor.Views.Windows
{
    /// <summary>
    /// Interaction logic for DriveBrowseWindow.xaml
    /// </summary>
    public partial class DriveBrowseWindow : Window
    {
        private DriveBrowseViewModel vm;
        /// <summary>
        /// Holds the status passed with the view model's close event; it stays false unless that
        /// event delivered true.
        /// </summary>
        public bool _status = false;

        public ObservableCollection<DirectoryNodeViewModel> TreeNodes { get; private set; }

        public DirectoryNodeViewModel root { get; set; }

        public DriveBrowseWindow(string PreviousSelecteedDrive, bool isEntireMachineBackup=false, bool isShowFixedDrivesExceptOSDrive=false, string windowTitle="")
        {
            InitializeComponent();
            if (isEntireMachineBackup)
            {
                // Only for an entire-machine backup does the seventh row of locationGrid get a
                // fixed 40-unit height; otherwise the XAML height is kept.
                locationGrid.RowDefinitions[6].Height = new GridLength(40);
            }
            root = new DirectoryNodeViewModel(false, false, true, true, true, FolderSelectionType.IncludeSelectAllExDrivesWithOutEmptyFolder);
            // The tree binds to this collection instead of the window's DataContext, so it shows
            // root while other bindings use the view model.
            TreeNodes = new ObservableCollection<DirectoryNodeViewModel>() { root };
            CustomTree.DataContext = TreeNodes;

            // The view model gets this window, and FocusItem is internal so code in this assembly
            // can highlight a node by path.
            vm = new DriveBrowseViewModel(PreviousSelecteedDrive, this, isEntireMachineBackup, isShowFixedDrivesExceptOSDrive);
            vm.DriveBrowseWindowCloseReceived += new DriveBrowseViewModel.DriveBrowseWindowOpenHandler(Vm_DriveBrowseWindowCloseRecieved);
            vm.DriveTreeItemModificationReceived += new DriveBrowseViewModel.DriveTreeItemModificationHandler(vm_DriveTreeItemModificationReceived);
            DataContext = vm;
        }

        private void Vm_DriveBrowseWindowCloseRecieved(bool status)
        {
            _status = status;
            this.Close();
        }
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (Owner != null)
            {
                if (!Owner.IsEnabled)
                    Owner.IsEnabled = true;
            }
        }
        private void vm_DriveTreeItemModificationReceived()
        {
            ScrollViewer sw = FindScrollViewer(CustomTree);
            if (sw != null)
            {
                // Each modification moves the first scroll viewer found inside the tree 50 units
                // further down; nothing happens if there is none.
                sw.ScrollToVerticalOffset(sw.VerticalOffset + 50);
            }
        }

        /// <summary>
        /// Depth-first search yielding elements of type T. Direct children of parent are yielded
        /// whether visible or not, but anything found through recursion must pass IsVisible, so
        /// items under a collapsed tree node are skipped.
        /// </summary>
        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject parent) where T : UIElement
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                var childAsTyped = child as T;
                if (childAsTyped != null)
                {
                    yield return childAsTyped;
                }

                foreach (T grandChild in FindVisualChildren<T>(child))
                {
                    if (grandChild.IsVisible)
                    {
                        yield return grandChild;
                    }
                }
            }
        }

        internal void FocusItem(string path)
        {
            try
            {
                // Paths match ignoring case and trailing backslashes, so an item for "C:\Data\"
                // matches "c:\data"; the first match in visual order wins.
                TreeViewItem treeViewItem = FindVisualChildren<TreeViewItem>(this)
                    .FirstOrDefault(item =>
                        string.Equals(
                            (item.Header as DirectoryNodeViewModel).FullPath.TrimEnd('\\'),
                            path.TrimEnd('\\'),
                            System.StringComparison.OrdinalIgnoreCase
                        )
                    );
                // If no item matches, treeViewItem is null and the exception is swallowed, so
                // nothing is highlighted; a header that is not a DirectoryNodeViewModel ends the
                // same way.
                treeViewItem.BringIntoView();
                Color color = (Color)ColorConverter.ConvertFromString("#CCE8FF");
                treeViewItem.Background = new SolidColorBrush(color);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns d itself when it is a ScrollViewer, otherwise the first one met depth-first
        /// among its descendants, or null when there is none.
        /// </summary>
        private ScrollViewer FindScrollViewer(DependencyObject d)
        {
            if (d is ScrollViewer)
                return d as ScrollViewer;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
            {
                DependencyObject o = VisualTreeHelper.GetChild(d, i);
                ScrollViewer result = FindScrollViewer(o);
                if (result != null)
                    return result;
            }
            return null;
        }
    }
}
