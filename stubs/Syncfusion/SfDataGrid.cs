// Stand-in for Syncfusion's SfDataGrid and its columns, written for lorvaNia: the package is not
// served here. A read-only WPF DataGrid does the work.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Data;

namespace Syncfusion.UI.Xaml.Grid
{
    public enum GridSelectionMode
    {
        Single,
        Multiple,
    }

    public class SfDataGrid : Border
    {
        private readonly DataGrid dataGrid = new DataGrid { IsReadOnly = true, SelectionMode = DataGridSelectionMode.Single };

        public SfDataGrid()
        {
            Child = dataGrid;
        }

        public bool AutoGenerateColumns
        {
            get => dataGrid.AutoGenerateColumns;
            set => dataGrid.AutoGenerateColumns = value;
        }

        /// <summary>
        /// Star shares the grid's width among the columns.
        /// </summary>
        public DataGridLengthUnitType ColumnSizer
        {
            get => dataGrid.ColumnWidth.UnitType;
            set => dataGrid.ColumnWidth = new DataGridLength(1, value);
        }

        public GridSelectionMode SelectionMode
        {
            get => dataGrid.SelectionMode == DataGridSelectionMode.Extended ? GridSelectionMode.Multiple : GridSelectionMode.Single;
            set => dataGrid.SelectionMode = value == GridSelectionMode.Multiple ? DataGridSelectionMode.Extended : DataGridSelectionMode.Single;
        }

        public ObservableCollection<DataGridColumn> Columns => dataGrid.Columns;

        public IEnumerable ItemsSource
        {
            get => dataGrid.ItemsSource;
            set => dataGrid.ItemsSource = value;
        }

        public IList SelectedItems => dataGrid.SelectedItems;
    }

    public class GridTextColumn : DataGridTextColumn
    {
        public string MappingName
        {
            get => SortMemberPath;
            set
            {
                SortMemberPath = value;
                Binding = new Binding(value);
            }
        }

        public string HeaderText
        {
            get => Header as string;
            set => Header = value;
        }
    }

    public class GridCheckBoxColumn : DataGridCheckBoxColumn
    {
        public string MappingName
        {
            get => SortMemberPath;
            set
            {
                SortMemberPath = value;
                Binding = new Binding(value);
            }
        }

        public string HeaderText
        {
            get => Header as string;
            set => Header = value;
        }
    }

    /// <summary>
    /// The cells show CellTemplate with the row object as their DataContext; MappingName is the
    /// property the column sorts by.
    /// </summary>
    public class GridTemplateColumn : DataGridTemplateColumn
    {
        public string MappingName
        {
            get => SortMemberPath;
            set => SortMemberPath = value;
        }

        public string HeaderText
        {
            get => Header as string;
            set => Header = value;
        }
    }
}
