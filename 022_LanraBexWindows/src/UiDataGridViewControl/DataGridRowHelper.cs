/*
 * Extension helper that returns a DataGrid row's cells by searching the row's visual tree depth
 * first and taking the first level of children that holds a DataGridCell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
namespace LanraBex.Windows.UiDataGridViewControl
{
    public static class DataGridRowHelper
    {
        public static List<DataGridCell> GetDataGridCells(this DataGridRow dataGridRow)
        {
            List<DataGridCell> dataGridCells = null;

            if (dataGridRow != null)
            {
                DependencyObject dependencyObject = dataGridRow;
                dataGridCells = GetDataGridCells(dependencyObject);
                if (dataGridCells != null)
                {
                    // The search collects cells from the highest index down, so reversing restores
                    // column order; e.g. children [A, B, C] are gathered as C, B, A and returned
                    // as A, B, C.
                    dataGridCells.Reverse();
                }
            }
            return dataGridCells;
        }
        /// <summary>
        /// Returns null when no descendant of parent is a DataGridCell.
        /// </summary>
        private static List<DataGridCell> GetDataGridCells(DependencyObject parent)
        {
            List<DataGridCell> dataGridCells = null;
            if (parent != null)
            {
                int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
                DependencyObject tempDependencyObject;
                for (int index = childrenCount - 1; index >= 0; index--)
                {
                    tempDependencyObject = VisualTreeHelper.GetChild(parent, index);
                    if (tempDependencyObject is DataGridCell)
                    {
                        dataGridCells = new List<DataGridCell>();

                        // Once the last cell child, at index k, is found, every sibling from k
                        // down to 0 is added; siblings that are not cells become null entries.
                        for (int i = index; i >= 0; i--)
                        {
                            tempDependencyObject = VisualTreeHelper.GetChild(parent, i);
                            dataGridCells.Add(tempDependencyObject as DataGridCell);
                        }
                        break;
                    }
                    // Otherwise descend into this child; the first non-null result ends the
                    // search.
                    dataGridCells = GetDataGridCells(tempDependencyObject);
                    if (dataGridCells != null)
                    {
                        break;
                    }
                }
            }
            return dataGridCells;
        }
    }
}
