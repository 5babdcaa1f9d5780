/*
 * Extension that collects the DataGridCell elements of a row by searching its visual tree,
 * returned in ascending child order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace Tool.Framework
{
    public static class DataGridRowHelper
    {

        /// <summary>
        /// Returns null for a null row or when no cell is found; otherwise reverses the helper's
        /// last-to-first list, so three cells gathered as 2, 1, 0 come back as 0, 1, 2.
        /// </summary>
        public static List<DataGridCell> GetDataGridCells(this DataGridRow dataGridRow)
        {
            List<DataGridCell> result = null;
            if (dataGridRow != null)
            {
                DependencyObject itemPresenter = dataGridRow;
                result = GetDataGridCells(itemPresenter);
                if (result != null)
                {
                    result.Reverse();
                }
            }
            return result;
        }

        /// <summary>
        /// Depth-first search from the last child backwards; non-cell children are searched
        /// recursively, and the first subtree that yields cells ends the search.
        /// </summary>
        private static List<DataGridCell> GetDataGridCells(DependencyObject parent)
        {
            List<DataGridCell> result = null;
            if (parent != null)
            {
                int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = childrenCount - 1; i >= 0; i--)
                {
                    var child = VisualTreeHelper.GetChild(parent, i);
                    if (child is DataGridCell)
                    {
                        result = new List<DataGridCell>();
                        // At the first level holding a cell, takes that child and every sibling
                        // before it, from index i down to 0.
                        for (int j = i; j >= 0; j--)
                        {
                            child = VisualTreeHelper.GetChild(parent, j);
                            result.Add(child as DataGridCell);
                        }
                        break;
                    }
                    else
                    {
                        result = GetDataGridCells(child);
                        if (result != null)
                            break;
                    }
                }
            }
            return result;
        }
    }
}
