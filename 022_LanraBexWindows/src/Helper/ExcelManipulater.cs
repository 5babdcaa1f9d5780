using System;
using System.Data;
using System.Linq;
using System.Threading;
using LanraBex.Windows.Helper;

namespace LanraBex.Windows
{
    /// <summary>
    /// Writes a data set to an .xls file (ExcelHepler.Export) on a worker thread, reporting the
    /// rows written and then the result.
    /// </summary>
    public class ExcelManipulater
    {
        public event EventHandler<ExportProgressChangedEventArgs> ExportProgressChanged;

        /// <summary>
        /// completed gets true, or false and the reason, on the worker thread.
        /// </summary>
        public void ExportToExcel(DataSet dataSet, string fileName, Action<bool, string> completed)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                int total = dataSet == null ? 0 : dataSet.Tables.Cast<DataTable>().Sum(t => t.Rows.Count);
                OnExportProgressChanged(0, total);
                bool result = false;
                string errorMsg = string.Empty;
                try
                {
                    result = dataSet.Export(fileName);
                    if (!result)
                    {
                        errorMsg = fileName;
                    }
                }
                catch (Exception ex)
                {
                    errorMsg = ex.Message;
                }
                if (result)
                {
                    OnExportProgressChanged(total, total);
                }
                if (completed != null)
                {
                    completed(result, errorMsg);
                }
            });
        }

        private void OnExportProgressChanged(int exportedCount, int totalCount)
        {
            if (ExportProgressChanged != null)
            {
                ExportProgressChanged(this, new ExportProgressChangedEventArgs(exportedCount, totalCount));
            }
        }
    }
}
