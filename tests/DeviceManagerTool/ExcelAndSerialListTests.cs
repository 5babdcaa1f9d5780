using System;
using System.Data;
using System.IO;
using System.Linq;
using WelneTro.DeviceManagerTool;
using Xunit;

namespace Tests.DeviceManagerTool
{
    /// <summary>
    /// ExcelHepler (DataSet to .xls and back: point sheets, LoRa name lists) and the serial
    /// option lists the serial search turns its codes into text with.
    /// </summary>
    public class ExcelAndSerialListTests
    {
        [Fact]
        public void ExcelExportThenImport_GivesCellsAsTextRowByRow()
        {
            var t = new DataTable();
            t.Columns.Add("a", typeof(object));
            t.Columns.Add("b", typeof(object));
            t.Columns.Add("c", typeof(object));
            t.Rows.Add("Index", "Name", "Value");
            t.Rows.Add(1, "温度", 21.5);
            t.Rows.Add(DBNull.Value, DBNull.Value, DBNull.Value);   // written blank, skipped on import
            t.Rows.Add(2, "DI1", true);
            var ds = new DataSet();
            ds.Tables.Add(t);
            string file = Path.Combine(Path.GetTempPath(), "dmt_excel_" + Guid.NewGuid().ToString("N") + ".xls");
            try
            {
                Assert.True(ds.Export(file));

                DataTable all = ExcelHepler.Import(file);
                Assert.Equal(3, all.Columns.Count);
                Assert.Equal(3, all.Rows.Count);
                Assert.Equal(new object[] { "1", "温度", "21.5" }, all.Rows[1].ItemArray);
                Assert.Equal(new object[] { "2", "DI1", "TRUE" }, all.Rows[2].ItemArray);

                DataTable body = ExcelHepler.Import(file, true);
                Assert.Equal(2, body.Rows.Count);
                Assert.Equal("1", body.Rows[0][0]);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The header export (name/point lists, converter register tables): one header row is
        /// not merged, so the rows below it are written.
        /// </summary>
        [Fact]
        public void ExcelExportWithHeader_WritesHeaderThenRows()
        {
            var t = new DataTable();
            t.Columns.Add("Name");
            t.Columns.Add("Point");
            t.Rows.Add("DI1", "1");
            var ds = new DataSet();
            ds.Tables.Add(t);
            string file = Path.Combine(Path.GetTempPath(), "dmt_header_" + Guid.NewGuid().ToString("N") + ".xls");
            try
            {
                bool ok = false;
                ExcelHepler.Export(ds, file, true, (result, message) => ok = result);
                Assert.True(ok);
                DataTable read = ExcelHepler.Import(file);
                Assert.Equal(new object[] { "Name", "Point" }, read.Rows[0].ItemArray);
                Assert.Equal(new object[] { "DI1", "1" }, read.Rows[1].ItemArray);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ExcelImport_MissingOrBadFile_GivesEmptyTable()
        {
            Assert.Equal(0, ExcelHepler.Import(Path.Combine(Path.GetTempPath(), "dmt_missing.xls")).Rows.Count);
            string bad = Path.Combine(Path.GetTempPath(), "dmt_bad_" + Guid.NewGuid().ToString("N") + ".xls");
            File.WriteAllText(bad, "not a workbook");
            try
            {
                Assert.Equal(0, ExcelHepler.Import(bad).Rows.Count);
                Assert.False(new DataSet().Export(null));
            }
            finally
            {
                File.Delete(bad);
            }
        }

        /// <summary>
        /// The serial search stores baud and parity as codes and turns them into the text the
        /// connect string needs ("S:9600,None,8,1") through these lists.
        /// </summary>
        [Fact]
        public void SerialCodes_MapToTheSameRatesAndParityTextEverywhere()
        {
            var m = SerialPortCommonManager.Single;
            var rates = m.GetBaudrateList();
            var codes = m.GetBaudrateCodeList().Where(c => c.Key >= 0).ToList();
            Assert.Equal(rates.Select(r => r.Value), codes.OrderBy(c => c.Key).Select(c => c.Value));
            Assert.Equal("9600", codes.Single(c => c.Key == 3).Value);

            foreach (var p in m.GetParityList())
            {
                Assert.Equal(p.Value, m.GetParityString(p.Key));
            }
            Assert.Equal("", m.GetParityString(9));
            Assert.All(m.GetAppointParityList(), p => Assert.Equal(m.GetParityString(p.Key), p.Value));
            Assert.Equal(new[] { 1200, 9600 }, m.GetBaudrateList(new System.Collections.Generic.List<int> { 1200, 9600 }).Select(k => k.Key));
        }
    }
}
