// Stand-in for Syncfusion's ComboBoxAdv, written for lorvaNia: the package is not served here.
// With AllowMultiSelect, a click on an item adds it to SelectedItems or removes it from there, and
// the box shows the selected items' text.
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

            if (selectedItems.Contains(item))
            {
                selectedItems.Remove(item);
            }
            else
            {
                selectedItems.Add(item);
            }
            ShowSelection();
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
