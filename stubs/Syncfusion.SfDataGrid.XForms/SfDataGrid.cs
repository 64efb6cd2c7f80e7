// Stand-in for Syncfusion.SfDataGrid.XForms (Syncfusion.Xamarin.SfDataGrid), namespace
// Syncfusion.SfDataGrid.XForms: SfDataGrid, its columns, event arguments, enums and DataGridStyle.
// The grid is a Xamarin.Forms Grid: row 0 holds a header cell per column, rows 1..n one row of cells
// per item of ItemsSource (a Label bound to the column's DisplayBinding or MappingName, or a GridTemplateColumn's CellTemplate). A tap selects
// as SelectionMode says and raises SelectionChanged; a swipe raises SwipeEnded when AllowSwiping.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using Syncfusion.Data;
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    public enum SelectionUnit
    {
        Row
    }

    public enum ColumnSizer
    {
        None,
        Star
    }

    public enum SelectionMode
    {
        None,
        Single,
        Multiple
    }

    public enum GridLinesVisibility
    {
        Horizontal,
        Both
    }

    public class GridColumn : BindableObject
    {
        public static readonly BindableProperty HeaderTextProperty = BindableProperty.Create(
            nameof(HeaderText), typeof(string), typeof(GridColumn), null);

        public static readonly BindableProperty MappingNameProperty = BindableProperty.Create(
            nameof(MappingName), typeof(string), typeof(GridColumn), null);

        public string HeaderText
        {
            get { return (string)GetValue(HeaderTextProperty); }
            set { SetValue(HeaderTextProperty, value); }
        }

        public string MappingName
        {
            get { return (string)GetValue(MappingNameProperty); }
            set { SetValue(MappingNameProperty, value); }
        }
    }

    public class GridTextColumn : GridColumn
    {
        // A plain property, so that XAML stores the Binding here instead of binding this property.
        public BindingBase DisplayBinding { get; set; }
    }

    // A column whose cells are made from CellTemplate (a View, or a ViewCell whose View is taken).
    public class GridTemplateColumn : GridColumn
    {
        public static readonly BindableProperty CellTemplateProperty = BindableProperty.Create(
            nameof(CellTemplate), typeof(DataTemplate), typeof(GridTemplateColumn), null);

        public DataTemplate CellTemplate
        {
            get { return (DataTemplate)GetValue(CellTemplateProperty); }
            set { SetValue(CellTemplateProperty, value); }
        }
    }

    public class GridColumnCollection : ObservableCollection<GridColumn>
    {
    }

    public class GridSelectionChangedEventArgs : EventArgs
    {
        public GridSelectionChangedEventArgs(IList<object> addedItems)
        {
            AddedItems = addedItems;
        }

        public IList<object> AddedItems { get; }
    }

    public class SwipeEndedEventArgs : EventArgs
    {
        public SwipeEndedEventArgs(object rowData)
        {
            RowData = rowData;
        }

        public object RowData { get; }
    }

    public class DataGridStyle
    {
        public GridLinesVisibility GridLinesVisibility { get; set; } = GridLinesVisibility.Horizontal;

        /// <summary>
        /// In this stub the grid never reads these colors or the lines setting. Overriding them
        /// changes nothing on screen, and selected rows get no highlight. SfDataGrid paints its
        /// header, selected rows, current-cell border and grid lines from them.
        /// </summary>
        public virtual Color GetHeaderBackgroundColor()
        {
            return Color.Default;
        }

        public virtual Color GetSelectionBackgroundColor()
        {
            return Color.Default;
        }

        public virtual Color GetSelectionForegroundColor()
        {
            return Color.Default;
        }

        public virtual Color GetCurrentCellBorderColor()
        {
            return Color.Default;
        }

        public virtual GridLinesVisibility GetGridLinesVisibility()
        {
            return GridLinesVisibility;
        }
    }

    // One cell of a row; its Content is the cell's view.
    public class GridCell : ContentView
    {
        public DataColumnBase DataColumn { get; internal set; }
    }

    public class DataColumnBase
    {
        internal DataColumnBase(DataRowBase dataRow, GridColumn gridColumn, int columnIndex)
        {
            DataRow = dataRow;
            GridColumn = gridColumn;
            ColumnIndex = columnIndex;
        }

        public int ColumnIndex { get; }
        public int RowIndex { get { return DataRow.RowIndex; } }
        public GridColumn GridColumn { get; }
        internal DataRowBase DataRow { get; }
    }

    public class DataRowBase
    {
        internal DataRowBase(int rowIndex, object rowData, Grid element)
        {
            RowIndex = rowIndex;
            RowData = rowData;
            Element = element;
        }

        public int RowIndex { get; }
        public object RowData { get; }
        internal Grid Element { get; }
        internal List<DataColumnBase> VisibleColumns { get; } = new List<DataColumnBase>();
    }

    public class RowGenerator
    {
        public List<DataRowBase> Items { get; } = new List<DataRowBase>();
    }

    public class CurrentCellManager
    {
        private DataColumnBase dataColumn;

        internal void SetCurrentCell(DataColumnBase column)
        {
            dataColumn = column;
        }
    }

    public static class SelectionHelper
    {
        // Row 0 is the header, so row index n holds record n - 1; other rows hold no record.
        public static object GetRecordAtRowIndex(SfDataGrid dataGrid, int rowIndex)
        {
            var records = dataGrid.View.Records;
            return rowIndex >= 1 && rowIndex <= records.Count ? records[rowIndex - 1].Data : null;
        }
    }

    public static class SfDataGridHelpers
    {
        public static object GetCellValue(SfDataGrid dataGrid, object record, string mappingName)
        {
            return record?.GetType().GetRuntimeProperty(mappingName)?.GetValue(record);
        }

        public static RowGenerator GetRowGenerator(SfDataGrid dataGrid)
        {
            return dataGrid.RowGenerator;
        }
    }

    public class SfDataGrid : Grid
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(SfDataGrid), null,
            propertyChanged: (b, o, n) => ((SfDataGrid)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));

        public static readonly BindableProperty AutoGenerateColumnsProperty = BindableProperty.Create(
            nameof(AutoGenerateColumns), typeof(bool), typeof(SfDataGrid), true,
            propertyChanged: (b, o, n) => ((SfDataGrid)b).BuildRows());

        /// <summary>
        /// In this stub, AllowSorting, AllowResizingColumn, AllowColumnSelection, SelectionUnit and
        /// RightSwipeTemplate are only stored. Nothing here reads them, so a header tap never
        /// sorts, no column resizes and no template shows on swipe. In SfDataGrid these settings
        /// take effect.
        /// </summary>
        public static readonly BindableProperty AllowSortingProperty = BindableProperty.Create(
            nameof(AllowSorting), typeof(bool), typeof(SfDataGrid), false);

        public static readonly BindableProperty AllowResizingColumnProperty = BindableProperty.Create(
            nameof(AllowResizingColumn), typeof(bool), typeof(SfDataGrid), false);

        public static readonly BindableProperty AllowSwipingProperty = BindableProperty.Create(
            nameof(AllowSwiping), typeof(bool), typeof(SfDataGrid), false);

        public static readonly BindableProperty AllowColumnSelectionProperty = BindableProperty.Create(
            nameof(AllowColumnSelection), typeof(bool), typeof(SfDataGrid), false);

        public static readonly BindableProperty SelectionUnitProperty = BindableProperty.Create(
            nameof(SelectionUnit), typeof(SelectionUnit), typeof(SfDataGrid), SelectionUnit.Row);

        public static readonly BindableProperty ColumnSizerProperty = BindableProperty.Create(
            nameof(ColumnSizer), typeof(ColumnSizer), typeof(SfDataGrid), ColumnSizer.None,
            propertyChanged: (b, o, n) => ((SfDataGrid)b).BuildRows());

        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(
            nameof(SelectionMode), typeof(SelectionMode), typeof(SfDataGrid), SelectionMode.None);

        public static readonly BindableProperty RightSwipeTemplateProperty = BindableProperty.Create(
            nameof(RightSwipeTemplate), typeof(DataTemplate), typeof(SfDataGrid), null);

        private readonly List<object> selectedItems = new List<object>();
        private bool building;

        public SfDataGrid()
        {
            RowSpacing = 0;
            ColumnSpacing = 0;
            Columns = new GridColumnCollection();
            Columns.CollectionChanged += (s, e) =>
            {
                foreach (GridColumn column in e.NewItems ?? new GridColumn[0])
                    column.PropertyChanged += (c, a) => BuildRows();
                BuildRows();
            };
            CurrentCellManager = new CurrentCellManager();
            RowGenerator = new RowGenerator();
            View = new CollectionViewAdv(null);
        }

        public event EventHandler<GridSelectionChangedEventArgs> SelectionChanged;

        public event EventHandler<SwipeEndedEventArgs> SwipeEnded;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public bool AutoGenerateColumns
        {
            get { return (bool)GetValue(AutoGenerateColumnsProperty); }
            set { SetValue(AutoGenerateColumnsProperty, value); }
        }

        public bool AllowSorting
        {
            get { return (bool)GetValue(AllowSortingProperty); }
            set { SetValue(AllowSortingProperty, value); }
        }

        public bool AllowResizingColumn
        {
            get { return (bool)GetValue(AllowResizingColumnProperty); }
            set { SetValue(AllowResizingColumnProperty, value); }
        }

        public bool AllowSwiping
        {
            get { return (bool)GetValue(AllowSwipingProperty); }
            set { SetValue(AllowSwipingProperty, value); }
        }

        public bool AllowColumnSelection
        {
            get { return (bool)GetValue(AllowColumnSelectionProperty); }
            set { SetValue(AllowColumnSelectionProperty, value); }
        }

        public SelectionUnit SelectionUnit
        {
            get { return (SelectionUnit)GetValue(SelectionUnitProperty); }
            set { SetValue(SelectionUnitProperty, value); }
        }

        public ColumnSizer ColumnSizer
        {
            get { return (ColumnSizer)GetValue(ColumnSizerProperty); }
            set { SetValue(ColumnSizerProperty, value); }
        }

        public SelectionMode SelectionMode
        {
            get { return (SelectionMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        public DataTemplate RightSwipeTemplate
        {
            get { return (DataTemplate)GetValue(RightSwipeTemplateProperty); }
            set { SetValue(RightSwipeTemplateProperty, value); }
        }

        public GridColumnCollection Columns { get; }

        public CollectionViewAdv View { get; private set; }

        public CurrentCellManager CurrentCellManager { get; }

        internal RowGenerator RowGenerator { get; }

        // Every row is laid out at once, so the row is already in view and nothing scrolls.
        public void ScrollToRowIndex(int rowIndex, bool canAnimate, ScrollToPosition scrollToPosition)
        {
        }

        // Makes the cell at rowIndex, columnIndex the current cell and focuses its view.
        public void BeginEdit(int rowIndex, int columnIndex)
        {
            // This stub ignores whether editing is allowed and opens no editor: it only records
            // the current cell and focuses the cell's existing view. SfDataGrid's BeginEdit starts
            // editing only when editing is enabled on the grid.
            var column = RowGenerator.Items.Where(row => row.RowIndex == rowIndex)
                .SelectMany(row => row.VisibleColumns)
                .FirstOrDefault(cell => cell.ColumnIndex == columnIndex);
            if (column == null)
                return;
            CurrentCellManager.SetCurrentCell(column);
            var gridCell = column.DataRow.Element.Children.OfType<GridCell>().FirstOrDefault(cell => cell.DataColumn == column);
            gridCell?.Content?.Focus();
        }

        // For the device host: what a tap on row rowIndex does (row 0 is the header).
        public void TapRow(int rowIndex)
        {
            var row = RowGenerator.Items.FirstOrDefault(r => r.RowIndex == rowIndex);
            if (row == null || row.RowData == null || SelectionMode == SelectionMode.None)
                return;
            CurrentCellManager.SetCurrentCell(row.VisibleColumns.FirstOrDefault());
            var added = new List<object>();
            if (SelectionMode == SelectionMode.Single && !selectedItems.Contains(row.RowData))
            {
                selectedItems.Clear();
                selectedItems.Add(row.RowData);
                added.Add(row.RowData);
            }
            else if (SelectionMode == SelectionMode.Multiple)
            {
                if (!selectedItems.Remove(row.RowData))
                {
                    selectedItems.Add(row.RowData);
                    added.Add(row.RowData);
                }
            }
            else
            {
                return;
            }
            // In this stub the arguments carry only AddedItems, so deselection is never reported.
            // In Single mode the replaced row is dropped silently, and in Multiple mode an
            // untapped row raises the event with an empty list. Syncfusion's arguments also list
            // RemovedItems.
            SelectionChanged?.Invoke(this, new GridSelectionChangedEventArgs(added));
        }

        // For the device host: a swipe on row rowIndex, from its start to its end.
        public void SwipeRow(int rowIndex)
        {
            var row = RowGenerator.Items.FirstOrDefault(r => r.RowIndex == rowIndex);
            if (row != null && row.RowData != null && AllowSwiping)
                SwipeEnded?.Invoke(this, new SwipeEndedEventArgs(row.RowData));
        }

        private void OnItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (oldSource is INotifyCollectionChanged oldNotifier)
                oldNotifier.CollectionChanged -= OnSourceCollectionChanged;
            if (newSource is INotifyCollectionChanged newNotifier)
                newNotifier.CollectionChanged += OnSourceCollectionChanged;
            BuildRows();
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildRows();
        }

        private void BuildRows()
        {
            if (building || Columns == null)
                return;
            building = true;
            View = new CollectionViewAdv(ItemsSource);
            selectedItems.RemoveAll(item => !View.Records.Any(record => Equals(record.Data, item)));
            if (AutoGenerateColumns && Columns.Count == 0 && View.Records.Count > 0 && View.Records[0].Data != null)
            {
                foreach (var property in View.Records[0].Data.GetType().GetRuntimeProperties().Where(p => p.GetMethod != null && p.GetMethod.IsPublic && !p.GetMethod.IsStatic))
                    Columns.Add(new GridTextColumn { MappingName = property.Name, HeaderText = property.Name });
            }
            Children.Clear();
            RowDefinitions.Clear();
            RowGenerator.Items.Clear();
            AddRow(0, null);
            for (var i = 0; i < View.Records.Count; i++)
                AddRow(i + 1, View.Records[i].Data);
            building = false;
        }

        private void AddRow(int rowIndex, object rowData)
        {
            // In this stub each row, the header included, is its own Grid. With ColumnSizer.None
            // the Auto widths are measured row by row, so columns need not line up from one row to
            // the next. SfDataGrid keeps each column one width across all rows.
            var element = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            var row = new DataRowBase(rowIndex, rowData, element);
            if (rowData != null)
                element.BindingContext = rowData;
            for (var c = 0; c < Columns.Count; c++)
            {
                var gridColumn = Columns[c];
                element.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = ColumnSizer == ColumnSizer.Star ? GridLength.Star : GridLength.Auto
                });
                var dataColumn = new DataColumnBase(row, gridColumn, c);
                row.VisibleColumns.Add(dataColumn);
                View content;
                var template = (gridColumn as GridTemplateColumn)?.CellTemplate;
                if (rowData == null)
                    content = new Label { Text = gridColumn.HeaderText ?? gridColumn.MappingName };
                else if (template != null)
                {
                    var made = template.CreateContent();
                    content = made as View ?? ((ViewCell)made).View;
                }
                else
                {
                    content = new Label();
                    content.SetBinding(Label.TextProperty, CellBinding(gridColumn));
                }
                var cell = new GridCell { Content = content, DataColumn = dataColumn };
                Grid.SetColumn(cell, c);
                element.Children.Add(cell);
            }
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetRow(element, rowIndex);
            Children.Add(element);
            RowGenerator.Items.Add(row);
        }

        // A Binding serves one target, so each cell gets its own copy of the column's DisplayBinding.
        private static BindingBase CellBinding(GridColumn gridColumn)
        {
            var display = (gridColumn as GridTextColumn)?.DisplayBinding as Binding;
            if (display == null)
                return new Binding(gridColumn.MappingName);
            return new Binding(display.Path, display.Mode, display.Converter, display.ConverterParameter, display.StringFormat, display.Source);
        }
    }
}
