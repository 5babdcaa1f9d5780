/*
 * Extension that reports a grid column's width. It returns the explicit Width when one is set, and
 * otherwise returns the framework's internal DesiredWidth for auto-sized columns, whose Width is
 * NaN.
 */
using System;
using System.Reflection;
using System.Windows.Controls;

namespace WelneTro.DeviceManagerTool
{
    static class GridViewColumnHelper
    {
        /// <summary>
        /// DesiredWidth is non-public, hence the NonPublic and Instance flags. It is looked up
        /// once, when the class is initialized.
        /// </summary>
        private static PropertyInfo DesiredWidthProperty =
               typeof(GridViewColumn).GetProperty("DesiredWidth", BindingFlags.NonPublic | BindingFlags.Instance);

        public static Double GetColumnWidth(this GridViewColumn column)
        {
            if (!Double.IsNaN(column.Width))
            {
                return column.Width;
            }

            return (Double)DesiredWidthProperty.GetValue(column, null);
        }
    }
}
