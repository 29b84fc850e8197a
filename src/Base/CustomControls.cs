/*
 * Provides WPF helpers that search the visual tree for a descendant of a given type and fetch a
 * DataGrid cell by row and column index. When a row's cells are not yet realized, the row is
 * scrolled into view and layout is forced so the cells exist before the search is repeated.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Media;

namespace NORLEVEL
{
    public static class DataGridHelper
    {
        /// <summary>
        /// Searches depth-first, testing each child before its subtree, and returns the first match
        /// in child order, or null when nothing matches.
        /// </summary>
        public static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            T child = default(T);
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }
        
        /// <summary>
        /// column must be a valid index into grid.Columns. A null row returns null without touching
        /// the grid.
        /// </summary>
        public static DataGridCell GetCell(this DataGrid grid, DataGridRow row, int column)
        {
            if (row != null)
            {
                DataGridCellsPresenter presenter = GetVisualChild<DataGridCellsPresenter>(row);

                // try to get the cell but it may possibly be virtualized
                if (presenter == null)
                {
                    // now try to bring into view and retreive the cell
                    grid.ScrollIntoView(row, grid.Columns[column]);
                    // Forces layout to run at once, so the row's cell containers are generated
                    // before the second search.
                    grid.UpdateLayout();
                    presenter = GetVisualChild<DataGridCellsPresenter>(row);
                }

                return (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
            }

            return null;
        }
    }
}
