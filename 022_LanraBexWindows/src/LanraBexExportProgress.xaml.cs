/*
 * Carries an export's progress as the number of items exported against the total; both counts can
 * be changed after construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LanraBex.Windows
{
    public class ExportProgressChangedEventArgs : EventArgs
    {
        public ExportProgressChangedEventArgs(int exportedCount, int totalCount)
        {
            this.ExportedCount = exportedCount;
            this.TotalCount = totalCount;

        }

        public int ExportedCount { get; set; }
        public int TotalCount { get; set; }
    }

}
