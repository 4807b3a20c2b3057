/*
 * Fetches DataGrid rows and cells by index, even when the grid has not generated their containers.
 * Each lookup first asks the item container generator. When that returns null, as it does for
 * virtualized rows or cells, the grid scrolls the target into view and asks once more. Cell lookup
 * goes through the row's cells presenter and applies the row template first if the presenter is
 * not found.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace JalviBex.UI.AppFileControl.Helpers
{
    internal static class DataGridExtensions
    {
        public static DataGridRow GetRowByIndex(this DataGrid dataGrid, int rowIndex)
        {
            // Valid indices run from 0 to Items.Count - 1, so an empty grid rejects every index.
            if (rowIndex < 0 || rowIndex > dataGrid.Items.Count - 1)
            {
                throw new ArgumentOutOfRangeException($"'{rowIndex}' is not a valid index value.");
            }

            var item = dataGrid.Items[rowIndex];
            var row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex);
            if (row == null)
            {
                dataGrid.ScrollIntoView(item);
                row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex);
            }

            return row;
        }

        public static DataGridCell GetCellByRowAndColumn(this DataGrid dataGrid, DataGridRow row, int columnIndex)
        {
            var presenter = VisualTreeSearcher.FindChild<DataGridCellsPresenter>(row);
            if (presenter == null)
            {
                row.ApplyTemplate();
                presenter = VisualTreeSearcher.FindChild<DataGridCellsPresenter>(row);
            }

            // A row with no presenter even after ApplyTemplate has no cells to return.
            if (presenter == null)
            {
                return null;
            }

            var cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex);
            if (cell == null)
            {
                dataGrid.ScrollIntoView(row, dataGrid.Columns[columnIndex]);
                cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex);
            }
            return cell;
        }
    }
}
