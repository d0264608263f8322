/*
 * Wires a search box inside a combo box's drop-down template to a live filter on the combo's
 * items. Each opening of the drop-down clears the box and the filter. After that, every text
 * change updates the clear button and placeholder and filters the items again. The handlers are
 * static and find their controls through Tag: the box's Tag holds the combo and the clear button's
 * Tag holds the box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BriveDor.ViewModels.Utility
{
    /// <summary>
    /// Search box inside a combo box's drop-down (template parts "SearchBox", "SearchBoxClear",
    /// "SearchPlaceholder"): each opening starts with an empty search and the full list; typing
    /// filters the items by their text (a device's nickname), keeping the selected item.
    /// </summary>
    public static class ComboBoxSearchHelper
    {
        /// <summary>
        /// Meant to be called from the combo's DropDownOpened event; a null combo is ignored.
        /// </summary>
        public static void Combo_DropDownOpened(ComboBox combo)
        {
            if (combo == null)
                return;
            // Builds the template first so the named parts can be found before the drop-down has
            // ever been shown.
            combo.ApplyTemplate();
            TextBox searchBox = combo.Template.FindName("SearchBox", combo) as TextBox;
            if (searchBox != null)
            {
                searchBox.Tag = combo;
                // Detaching before attaching keeps one handler per control, although this runs on
                // every opening.
                searchBox.TextChanged -= SearchBox_TextChanged;
                searchBox.TextChanged += SearchBox_TextChanged;
                Button clearBtn = combo.Template.FindName("SearchBoxClear", combo) as Button;
                if (clearBtn != null)
                {
                    clearBtn.Tag = searchBox;
                    clearBtn.Click -= ClearButton_Click;
                    clearBtn.Click += ClearButton_Click;
                }
                // Raises TextChanged only if the box held text; the ApplyFilter call below clears
                // the filter even when it did not.
                searchBox.Text = string.Empty;
            }
            ApplyFilter(combo, string.Empty);
        }

        private static void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as Button)?.Tag is TextBox searchBox)
                searchBox.Text = string.Empty;
        }

        private static void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox searchBox = sender as TextBox;
            if (searchBox?.Tag is ComboBox combo)
            {
                // The clear button appears only while there is text, and the placeholder only
                // while there is none.
                Button clearBtn = combo.Template.FindName("SearchBoxClear", combo) as Button;
                if (clearBtn != null)
                    clearBtn.Visibility = string.IsNullOrEmpty(searchBox.Text) ? Visibility.Collapsed : Visibility.Visible;
                TextBlock placeholder = combo.Template.FindName("SearchPlaceholder", combo) as TextBlock;
                if (placeholder != null)
                    placeholder.Visibility = string.IsNullOrEmpty(searchBox.Text) ? Visibility.Visible : Visibility.Collapsed;
                ApplyFilter(combo, searchBox.Text);
            }
        }

        private static void ApplyFilter(ComboBox combo, string text)
        {
            if (combo.ItemsSource == null)
                return;
            // Surrounding spaces are ignored: " ph " is searched as "ph".
            FilterItems(combo, (text ?? string.Empty).Trim());
        }

        private static void FilterItems(ComboBox combo, string query)
        {
            // The default view is shared by everything bound to the same collection, so the filter
            // applies to it too.
            System.ComponentModel.ICollectionView view = CollectionViewSource.GetDefaultView(combo.ItemsSource);
            if (view == null)
                return;
            // The selected item is captured when the filter is built and always passes, so
            // filtering never hides the current choice. An empty query removes the filter and
            // shows every item.
            object selected = combo.SelectedItem;
            view.Filter = query.Length == 0 ? null : (Predicate<object>)(item => item == selected
                || (ItemText(item).IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0));
            view.Refresh();
        }

        private static string ItemText(object item)
        {
            if (item is IDComponent.Utility.ComboBoxItemDeviceID device)
                return device.NickName ?? string.Empty;
            return Convert.ToString(item) ?? string.Empty;
        }
    }
}
