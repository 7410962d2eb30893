// Stand-in for Syncfusion's ComboBoxAdv, written for lorvaNia: the package is not served here.
// With AllowMultiSelect, a choice of an item in the open drop-down adds it to SelectedItems or
// removes it from there, and the box shows the selected items' text.
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.Tools.Controls
{
    public class ComboBoxItemAdv : ComboBoxItem
    {
    }

    public class ComboBoxAdv : ComboBox
    {
        // A hidden item that stays selected, so that the box shows the selection's summary.
        private readonly ComboBoxItem summaryItem = new ComboBoxItem { Visibility = Visibility.Collapsed };
        private bool allowMultiSelect;
        private bool choosing;
        private IList selectedItems;

        public bool AllowMultiSelect
        {
            get => allowMultiSelect;
            set
            {
                allowMultiSelect = value;
                if (value && !Items.Contains(summaryItem))
                {
                    Items.Insert(0, summaryItem);
                }
                ShowSelection();
            }
        }

        public IList SelectedItems
        {
            get => selectedItems;
            set
            {
                selectedItems = value;
                ShowSelection();
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            var item = SelectedItem;
            if (!allowMultiSelect || selectedItems == null || item == null || item == summaryItem)
            {
                return;
            }

            // Only a choice made in the open drop-down toggles the item. The wheel and the arrow
            // keys also change the selection of a closed box; that only brings the summary back.
            if (IsDropDownOpen || choosing)
            {
                if (selectedItems.Contains(item))
                {
                    selectedItems.Remove(item);
                }
                else
                {
                    selectedItems.Add(item);
                }
            }
            ShowSelection();
        }

        protected override void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);
            // A choice made with the keyboard (Enter) is selected just after the drop-down closes.
            choosing = true;
            Dispatcher.BeginInvoke(new Action(() => choosing = false));
        }

        private void ShowSelection()
        {
            if (!allowMultiSelect)
            {
                return;
            }

            var selected = selectedItems?.Cast<object>().ToList() ?? new System.Collections.Generic.List<object>();
            foreach (var item in Items.OfType<Control>())
            {
                item.FontWeight = selected.Contains(item) ? FontWeights.Bold : FontWeights.Normal;
            }
            summaryItem.Content = string.Join(", ", selected.Select(x => x is ContentControl c ? c.Content : x));
            // Reselecting the summary refreshes the text in the box.
            SelectedItem = null;
            SelectedItem = summaryItem;
        }
    }
}
