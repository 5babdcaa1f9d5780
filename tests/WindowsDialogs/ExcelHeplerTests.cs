using System;
using System.Data;
using System.IO;
using LanraBex.Windows.Helper;
using Xunit;

namespace Tests.WindowsDialogs
{
    public class ExcelHeplerTests
    {
        [Fact]
        public void Export_ThenImport_GivesTheFirstSheetBackAsText_SkippingEmptyRows()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Port", typeof(int));
            table.Columns.Add("On", typeof(bool));
            table.Rows.Add("COM1", 9600, true);
            table.Rows.Add("", DBNull.Value, DBNull.Value);
            table.Rows.Add("COM2", 115200, false);
            DataSet set = new DataSet();
            set.Tables.Add(table);
            string file = Path.Combine(Path.GetTempPath(), "win3_excel_" + Guid.NewGuid().ToString("N") + ".xls");
            try
            {
                Assert.True(set.Export(file));

                DataTable read = ExcelHepler.Import(file);
                Assert.Equal(3, read.Columns.Count);
                Assert.Equal(2, read.Rows.Count);
                Assert.Equal(new object[] { "COM1", "9600", "TRUE" }, read.Rows[0].ItemArray);
                Assert.Equal(new object[] { "COM2", "115200", "FALSE" }, read.Rows[1].ItemArray);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void Import_MissingFile_GivesAnEmptyTable()
        {
            Assert.Equal(0, ExcelHepler.Import(Path.Combine(Path.GetTempPath(), "win3_missing.xls")).Rows.Count);
        }
    }
}
