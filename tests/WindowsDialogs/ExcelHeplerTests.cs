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
        public void ExportWithHeader_TableThatFailsToFill_ReportsFailureAndSavesNothing()
        {
            DataTable table = new DataTable("Points");
            table.Columns.Add("Text", typeof(string));
            table.Rows.Add(new string('a', 40000)); // longer than an .xls cell holds
            DataSet set = new DataSet();
            set.Tables.Add(table);
            string file = Path.Combine(Path.GetTempPath(), "win3_excel_" + Guid.NewGuid().ToString("N") + ".xls");
            bool? result = null;

            WelneTro.DeviceManagerTool.ExcelHepler.Export(set, file, true, (ok, message) => result = ok);

            Assert.False(result);
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void Import_SheetWhoseTopRowIsBlank_GivesTheRowsBelow()
        {
            // NPOI is not visible to this project at compile time, so the sheet is built through
            // reflection: rows 2 and 3 hold data, rows 0 and 1 do not exist.
            Type bookType = Type.GetType("NPOI.HSSF.UserModel.HSSFWorkbook, NPOI.Core", true);
            object book = Activator.CreateInstance(bookType);
            object sheet = bookType.GetMethod("CreateSheet", Type.EmptyTypes).Invoke(book, null);
            string[][] cells = { new[] { "COM1", "9600" }, new[] { "COM2", "115200" } };
            for (int i = 0; i < cells.Length; i++)
            {
                object row = sheet.GetType().GetMethod("CreateRow", new[] { typeof(int) }).Invoke(sheet, new object[] { i + 2 });
                for (int j = 0; j < cells[i].Length; j++)
                {
                    object cell = row.GetType().GetMethod("CreateCell", new[] { typeof(int) }).Invoke(row, new object[] { j });
                    cell.GetType().GetMethod("SetCellValue", new[] { typeof(string) }).Invoke(cell, new object[] { cells[i][j] });
                }
            }
            string file = Path.Combine(Path.GetTempPath(), "win3_excel_" + Guid.NewGuid().ToString("N") + ".xls");
            try
            {
                using (FileStream stream = new FileStream(file, FileMode.Create, FileAccess.Write))
                {
                    System.Reflection.MethodInfo write = Array.Find(bookType.GetMethods(), m => m.Name == "Write" && m.GetParameters().Length > 0 && m.GetParameters()[0].ParameterType == typeof(Stream));
                    object[] args = new object[write.GetParameters().Length];
                    args[0] = stream;
                    for (int k = 1; k < args.Length; k++)
                    {
                        args[k] = write.GetParameters()[k].DefaultValue;
                    }
                    write.Invoke(book, args);
                }

                DataTable read = ExcelHepler.Import(file);
                Assert.Equal(2, read.Rows.Count);
                Assert.Equal(new object[] { "COM1", "9600" }, read.Rows[0].ItemArray);
                Assert.Equal(new object[] { "COM2", "115200" }, read.Rows[1].ItemArray);
                // The device manager tool's copy reads the same sheet; with a header it skips the first existing row.
                Assert.Equal(new object[] { "COM2", "115200" }, WelneTro.DeviceManagerTool.ExcelHepler.Import(file, true).Rows[0].ItemArray);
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
