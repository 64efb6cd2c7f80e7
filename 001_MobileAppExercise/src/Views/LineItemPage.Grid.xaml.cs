/*
 * Drives quantity entry in the Syncfusion data grid of the line item page. Focus handlers on the
 * grid entries select the whole text, record the row in the shared rowIndex field and push the
 * row's item code to the view model's price setters. GridEntry_Completed reads that rowIndex, so a
 * focus event has to come before Completed. It adds the row's quantities to the order and moves
 * editing to the next row or the next category. AddItemsToSlsLin turns OrdQty and CaseQty cell
 * values into integers and passes only non-zero rows to AddGridItemsToOrder. LoadItemQtys writes
 * quantities fetched through the view model back into realized rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Syncfusion.DataSource.Extensions;

using System.Reflection;
using System.Threading.Tasks;
using MobileAppExercise.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.SfDataGrid;
using Syncfusion.Data;

namespace MobileAppExercise.Views
{
public partial class LineItemPage 
{
        private void item_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            var cellManager = itemsDataGrid.CurrentCellManager;

            // Reads the grid's internal current column through reflection, matching the field name
            // as a string, so it depends on the grid keeping a member called exactly "dataColumn".
            FieldInfo dataColumnField =
                cellManager.GetType().GetRuntimeFields().FirstOrDefault(x => x.Name == "dataColumn");

            var result = dataColumnField.GetValue(cellManager);

            DataColumnBase dataColBase = result as DataColumnBase;
            if (dataColBase != null)
            {
                // Walks the same way through the DataRow, then its Element, then that element's
                // Children to reach the row's cells.
                var dataRow = dataColBase.GetType().GetRuntimeProperties().FirstOrDefault(x => x.Name == "DataRow")
                    .GetValue(dataColBase);
                if (dataRow != null)
                {
                    var element = dataRow.GetType().GetRuntimeProperties().FirstOrDefault(x => x.Name == "Element")
                        .GetValue(dataRow);
                    if (element != null)
                    {
                        var children = element.GetType().GetRuntimeProperties().FirstOrDefault(x => x.Name == "Children")?.GetValue(element) as IEnumerable;
                        if (children != null)
                        {
                            
                            foreach (var item in children)
                            {
                                GridCell gridCell = item as GridCell;
                                if (gridCell != null)
                                {
                                    Xamarin.Forms.Entry entryBox = (gridCell).Content as Entry;
                                    if (entryBox != null)
                                    {
                                        // In columns 3 and 4 only the cell whose DataColumn is the
                                        // current one gets focus. In any other column, the first
                                        // cell in the row holding an Entry is focused.
                                        if (dataColBase.ColumnIndex == 3 || dataColBase.ColumnIndex == 4)
                                        {
                                            // This is a reference comparison against the object
                                            // read by reflection above.
                                            if (gridCell.DataColumn != result)
                                                continue;
                                            else
                                                entryBox.Focus();
                                        }
                                        else
                                            entryBox .Focus();
                                        // Stops after the first focus, so at most one entry per
                                        // selection takes focus.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public void AddItemsToSlsLin()
        {
            // Walks every record in the current view, not only the rows on screen.
            foreach (RecordEntry record in itemsDataGrid.View.Records)
            { 
                ItemsDisplay item = record.Data as ItemsDisplay;
                var ordQty = SfDataGridHelpers.GetCellValue(itemsDataGrid, record.Data, "OrdQty");
                var casQty = SfDataGridHelpers.GetCellValue(itemsDataGrid, record.Data, "CaseQty");
                // A cell value that does not parse, such as empty text, leaves the quantity at 0.
                // For example, OrdQty "2" with CaseQty "" gives 2 and 0, and the item is added.
                int itmQty; int.TryParse(ordQty.ToString(), out itmQty);
                int caseQty; int.TryParse(casQty.ToString(), out caseQty);
                // A row is added when either quantity is positive; rows with both at zero or below
                // are skipped.
                if (itmQty > 0 || caseQty > 0)
                {
                    viewModel.AddGridItemsToOrder(item, itmQty, caseQty);
                }
            }

        }

        public void AddItemsToSlsLin(int rowIndex)
        {
            // The grid row index is used directly here, but the record lookup below uses rowIndex
            // − 1: the code maps grid row n to view record n − 1.
            var rec = SelectionHelper.GetRecordAtRowIndex(itemsDataGrid, rowIndex);
            
            ItemsDisplay item = rec as ItemsDisplay;
            var recEntry = itemsDataGrid.View.GetRecordAt(rowIndex - 1);
            var ordQty = SfDataGridHelpers.GetCellValue(itemsDataGrid, recEntry.Data, "OrdQty");
            var casQty = SfDataGridHelpers.GetCellValue(itemsDataGrid, recEntry.Data, "CaseQty");
                int itmQty; int.TryParse(ordQty.ToString(), out itmQty);
                int caseQty; int.TryParse(casQty.ToString(), out caseQty);
                if (itmQty > 0 || caseQty > 0)
                {
                    viewModel.AddGridItemsToOrder(item, itmQty, caseQty);
                }

        }

        public async void LoadItemQtys()
        {
            // Waits four seconds before reading the row generator.
            await Task.Delay(4000);
            try { 
            for (int i = 0; i < viewModel.DisplayItems.Count; i++)
            {
                // Rows that are not realized give null. Their quantities are still fetched, but
                // nothing is written to them.
                var row = SfDataGridHelpers
                    .GetRowGenerator(itemsDataGrid).Items
                    .FirstOrDefault(x => x.RowIndex == i);
                // After these two awaits the code reads viewModel.OrdQty and viewModel.CaseQty as
                // the current item's values.
                await viewModel.GetGridOrdQty(viewModel.DisplayItems[i].ItemId);
                await viewModel.GetGridCaseQty(viewModel.DisplayItems[i].ItemId);
                if (row != null)
                {
                List<DataColumnBase> visibleGridColumns = row.GetType().GetRuntimeProperties().FirstOrDefault(x => x.Name.Equals("VisibleColumns")).GetValue(row) as List<DataColumnBase>; 
                // The order quantity property is found through the mapping name of the visible
                // column at index 3, and the case quantity through caseQtyColumn. Both are then
                // set on the row data by reflection.
                string colName = visibleGridColumns.FirstOrDefault(x => x.ColumnIndex == 3).GridColumn.MappingName;
                    // An exception here is caught per row, so the loop goes on to the next item.
                    // An exception outside this block ends the whole pass without notice.
                    try { 
                            row.RowData.GetType().GetProperty(colName).SetValue(row.RowData, viewModel.OrdQty);
                            row.RowData.GetType().GetProperty(caseQtyColumn.MappingName).SetValue(row.RowData, viewModel.CaseQty);
                        }
                        catch(Exception ex)
                        {
                            string mess = ex.Message;
                        }
                }
            }
            }
            catch(Exception ex)
            {

            }
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                int rowIndex = ((sender as Entry).Parent as GridCell).DataColumn.RowIndex;
                int colIndex = ((sender as Entry).Parent as GridCell).DataColumn.ColumnIndex;
            }
            catch (Exception ex)
            {
                var mess = ex.Message;
            }

        }

        private void GridEntry_Completed(object sender, EventArgs e)
        {
            // Runs only when the view model's OrderView is "GRID".
            if (viewModel.OrderView == "GRID")
            {

                // rowIndex is the shared field last set by a focus handler, not read from the
                // sender.
                AddItemsToSlsLin(rowIndex);
                // With the n-to-n−1 row mapping, rowIndex equal to the item count is the last
                // record; with 10 items, row 10 is the last.
                if (rowIndex == viewModel.DisplayItems.Count)
                {
                // On the last row, it moves to the next category when categories are shown, or
                // otherwise focuses the grid's first child.
                if (viewModel.CategoryVisible)
                {
                    viewModel.NextCatCommand.Execute(null);
                }
                else
                {
                        ((Grid)itemsDataGrid).Children.ElementAt(0).Focus();
                    }
                }
                else
                {
                itemsDataGrid.ScrollToRowIndex(rowIndex + 1, true, ScrollToPosition.Start);
                }


                int colIndex = ((sender as Entry).Parent as GridCell).DataColumn.ColumnIndex;
                // Editing begins on the next row in the same column. This also runs after the last
                // row.
                itemsDataGrid.BeginEdit(rowIndex + 1, colIndex);
            }
        }

        private void gridOrdEntry_Focused(object sender, FocusEventArgs e)
        {
            // The work is posted to the main thread, so the selection is applied after the focus
            // event has been handled.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    Entry s = (Entry)sender;
                    s.CursorPosition = 0;
                    // Selecting the whole text means a typed digit replaces the old quantity. If
                    // Text is null, the Length read throws and the catch skips the remaining
                    // steps, so rowIndex keeps its old value.
                    s.SelectionLength = s.Text.Length;

                    // Stored for GridEntry_Completed, which reads it when the user finishes the
                    // entry.
                    rowIndex = ((sender as Entry).Parent as GridCell).DataColumn.RowIndex;

                    int rowIndx = ((sender as Entry).Parent as GridCell).DataColumn.RowIndex;
                    int colIndex = ((sender as Entry).Parent as GridCell).DataColumn.ColumnIndex;
                    var rec = SelectionHelper.GetRecordAtRowIndex(itemsDataGrid, rowIndx - 1);
                    // The record is found at row index minus one, following the same row-to-record
                    // mapping as AddItemsToSlsLin.
                    var recEntry = itemsDataGrid.View.Records[rowIndx - 1];
                    var itemCode = SfDataGridHelpers.GetCellValue(itemsDataGrid, recEntry.Data, "ItemCode");
                    // Both price values are set from the focused row's item code before the
                    // quantity is entered.
                    viewModel.SetGrossPrice(itemCode.ToString());
                    viewModel.SetCentsOff(itemCode.ToString());
                }
                catch (Exception ex)
                {
                    var mess = ex.Message;
                }
            });
        }

        /// <summary>
        /// Same steps as gridOrdEntry_Focused, for the case quantity entry.
        /// </summary>
        private void gridCaseEntry_Focused(object sender, FocusEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    Entry s = (Entry)sender;
                    s.CursorPosition = 0;
                    s.SelectionLength = s.Text.Length;

                    rowIndex = ((sender as Entry).Parent as GridCell).DataColumn.RowIndex;

                    int rowIndx = ((sender as Entry).Parent as GridCell).DataColumn.RowIndex;
                    int colIndex = ((sender as Entry).Parent as GridCell).DataColumn.ColumnIndex;
                    var rec = SelectionHelper.GetRecordAtRowIndex(itemsDataGrid, rowIndx - 1);
                    var recEntry = itemsDataGrid.View.Records[rowIndx - 1];
                    var itemCode = SfDataGridHelpers.GetCellValue(itemsDataGrid, recEntry.Data, "ItemCode");
                    viewModel.SetGrossPrice(itemCode.ToString());
                    viewModel.SetCentsOff(itemCode.ToString());
                }
                catch (Exception ex)
                {
                    var mess = ex.Message;
                }
            });
        }

        public void AdjustGridHeight()
        {
            // Only scrolls the grid back to row 0, aligned to the top; nothing here changes a
            // height.
            itemsDataGrid.ScrollToRowIndex(0, true, ScrollToPosition.Start);
        }

        /// <summary>
        /// Only selects the whole text; unlike the quantity handlers, it does not update rowIndex
        /// or the prices.
        /// </summary>
        private void gridCentsOff_Focused(object sender, FocusEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    Entry s = (Entry)sender;
                    s.CursorPosition = 0;
                    s.SelectionLength = s.Text.Length;
                }
                catch { }
            });
        }
    }
}
