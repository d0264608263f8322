/*
 * Adds type-to-filter search to the device combo boxes of a restore header. When a drop-down
 * opens, its template's search box, clear button and placeholder are wired up and any earlier
 * filter is removed. Typing restarts a 150 ms timer whose tick filters the combo's default
 * collection view by nickname. The timer and the last-edited search box are shared by all combos
 * in the control, so a tick filters only the most recently edited box. The clear button empties
 * the text, which runs the same path with an empty query and removes the filter.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IDComponent.Utility;
namespace BriveDor.Views.UserControls.Restore
{
    
    public partial class RestoreHeaderCommonControl : UserControl
    {
        
        /// <summary>
        /// Debounce timer: each keystroke restarts it, so filtering runs once, 150 ms after the
        /// last change.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _searchTimer;
        /// <summary>
        /// Search box that the next tick filters, set by Search_TextChanged.
        /// </summary>
        private System.Windows.Controls.TextBox _currentSearchBox;

        public RestoreHeaderCommonControl()
        {
            InitializeComponent();
            _searchTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(150)
            };
            _searchTimer.Tick += (s, e) =>
            {
                // Stopping first makes each tick one-shot; otherwise the filter would re-run every
                // 150 ms.
                _searchTimer.Stop();
                ApplyFilter(_currentSearchBox);
            };
        }

        public Visibility FullScreenExpandVisibility
        {
            get { return (Visibility)GetValue(FullScreenExpandVisibilityProperty); }
            set { SetValue(FullScreenExpandVisibilityProperty, value); }
        }

        /// <summary>
        /// Defaults to Collapsed until a host sets it.
        /// </summary>
        public static readonly DependencyProperty FullScreenExpandVisibilityProperty =
            DependencyProperty.Register("FullScreenExpandVisibility", typeof(Visibility), typeof(RestoreHeaderCommonControl),
            new FrameworkPropertyMetadata(Visibility.Collapsed));


        public Visibility CollapseButtonVisibility
        {
            get { return (Visibility)GetValue(CollapseButtonVisibilityProperty); }
            set { SetValue(CollapseButtonVisibilityProperty, value); }
        }
        public static readonly DependencyProperty CollapseButtonVisibilityProperty =
            DependencyProperty.Register("CollapseButtonVisibility", typeof(Visibility), typeof(RestoreHeaderCommonControl),
            new FrameworkPropertyMetadata(Visibility.Collapsed));

        
        private void DeviceCombo_DropDownOpened(object sender, EventArgs e)
        {
            try
            {
                if (sender is not System.Windows.Controls.ComboBox combo)
                    return;
                
                // Applying the template makes sure its named parts exist before FindName looks
                // them up.
                combo.ApplyTemplate();
                
                var searchBox = combo.Template.FindName("SearchBox", combo) as System.Windows.Controls.TextBox;
                if (searchBox == null)
                    return;

                
                // Removing before adding keeps a single subscription even though this runs on
                // every opening.
                searchBox.TextChanged -= Search_TextChanged;
                searchBox.TextChanged += Search_TextChanged;
                
                // The Tag links the box back to its combo for Search_TextChanged and ApplyFilter.
                searchBox.Tag = combo;
                
                var clearBtn = combo.Template.FindName("SearchBoxClear", combo) as Button;
                if (clearBtn == null)
                    return;

                clearBtn.Tag = searchBox;
                clearBtn.Click -= ClearSearchBox_PreviewMoseDown;
                clearBtn.Click += ClearSearchBox_PreviewMoseDown;

                
                // If the box held text, resetting it raises TextChanged, which schedules an
                // empty-query filter.
                searchBox.Text = "";
                
                var placeholder = combo.Template.FindName("SearchPlaceholder", combo) as TextBlock;
                if (placeholder != null)
                {
                    // The placeholder shows only while the box is empty.
                    placeholder.Visibility = string.IsNullOrEmpty(searchBox.Text)
                        ? Visibility.Visible : Visibility.Collapsed;

                    searchBox.TextChanged += (s2, e2) =>
                    {
                        placeholder.Visibility = string.IsNullOrEmpty(searchBox.Text)
                            ? Visibility.Visible : Visibility.Collapsed;
                    };
                }
                var dv = System.Windows.Data.CollectionViewSource.GetDefaultView(combo.ItemsSource);
                if (dv != null)
                {
                    // Drops any filter left from the last search so the full list shows on
                    // opening.
                    dv.Filter = null;   
                    dv.Refresh();
                }
            }
            catch (Exception ) { }
        }

        
        private void Search_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                if (sender is not System.Windows.Controls.TextBox tb) return;
                var combo = tb.Tag as System.Windows.Controls.ComboBox;

                
                // The clear button is shown only while the box has text.
                var clearBtn = combo?.Template.FindName("SearchBoxClear", combo) as Button;
                if (clearBtn != null)
                    clearBtn.Visibility = string.IsNullOrEmpty(tb.Text)
                        ? Visibility.Collapsed : Visibility.Visible;
                
                _currentSearchBox = tb;
                // Stop then Start restarts the full interval rather than continuing the old one.
                _searchTimer.Stop();
                _searchTimer.Start();
            }
            catch (Exception ) { }
        }
        
        
        private void ApplyFilter(System.Windows.Controls.TextBox tb)
        {
            try
            {
                
                // A null box or null text gives an empty query, and trimming turns a
                // whitespace-only query into an empty one, which removes the filter.
                string query = (tb?.Text ?? "").Trim();
                if (tb?.Tag is not System.Windows.Controls.ComboBox combo) return;

                var view = System.Windows.Data.CollectionViewSource.GetDefaultView(combo.ItemsSource);
                if (view == null) return;
                var selectedItem = combo.SelectedItem;
                // True when the query is empty or any nickname contains it, ignoring case; for
                // example, "lab" matches "Lab-PC". An item of another type makes Cast throw, and
                // the catch leaves the view unchanged.
                bool hasMatch = string.IsNullOrEmpty(query) ||
                                view.SourceCollection.Cast<ComboBoxItemDeviceID>()
                                    .Any(d => (d.NickName ?? "").IndexOf(query,
                                        StringComparison.OrdinalIgnoreCase) >= 0);


                // The selected item always passes, so the selection stays in the view even when it
                // does not match.
                view.Filter = string.IsNullOrEmpty(query) ? null : (obj =>
                {
                    string nick = (obj as ComboBoxItemDeviceID)?.NickName ?? "";
                    if (selectedItem != null && obj == selectedItem)
                        return true;
                    return nick.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0;
                });
                view.Refresh();

                
                // The Tag is false only when a non-empty query matches no nickname.
                combo.Tag = hasMatch;

                // The filter keeps the selected item, so its container is collapsed here when it
                // does not match. If no container exists yet, the step is skipped.
                if (selectedItem is ComboBoxItemDeviceID sel)
                {
                    string nick = sel.NickName ?? "";
                    bool visible = string.IsNullOrEmpty(query) ||
                                   nick.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0;
                    var selContainer = combo.ItemContainerGenerator.ContainerFromItem(sel) as ComboBoxItem;
                    if (selContainer != null)
                        selContainer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            catch (Exception ) { }
        }

        
        /// <summary>
        /// Wired to Click. Emptying the box leads through TextChanged and the timer to an
        /// unfiltered view.
        /// </summary>
        private void ClearSearchBox_PreviewMoseDown(object sender, RoutedEventArgs e)
        {
            try
            {
                var btn = sender as System.Windows.Controls.Button;
                if (btn == null) return;

                var tb = btn.Tag as System.Windows.Controls.TextBox;
                if (tb == null) return;

                tb.Text = string.Empty;
                tb.Focus();
                // Marking the event handled stops the Click from routing further.
                e.Handled = true; 
            }
            catch (Exception ) { }
        }
    }
}
