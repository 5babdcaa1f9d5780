using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelneTro.DeviceManagerTool.Common;
using Xunit;

namespace Tests.DeviceManagerTool
{
    /// <summary>
    /// LoRa-TH history (the panels save point values each refresh, QueryLoraTHHistoryPointValueDialog
    /// reads them back): SQLite file Data/PointValue.db under the program folder.
    /// </summary>
    public class HistoryPointValueTests
    {
        static HistoryPointValueTests()
        {
            // System.Data.SQLite looks for its native SQLite.Interop.dll beside its own assembly,
            // which the test runner may have copied elsewhere.
            string sqliteDirectory = Path.GetDirectoryName(typeof(System.Data.SQLite.SQLiteConnection).Assembly.Location);
            string interop = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SQLite.Interop.dll");
            if (File.Exists(interop) && !File.Exists(Path.Combine(sqliteDirectory, "SQLite.Interop.dll")))
            {
                File.Copy(interop, Path.Combine(sqliteDirectory, "SQLite.Interop.dll"));
            }
        }

        [Fact]
        public void SavedValues_AreReadBackPerDeviceAndTimeRange_OldestFirst()
        {
            string mac = "A1" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var t0 = new DateTime(2026, 3, 1, 8, 0, 0);
            var saved = new List<HistoryDevicePointValue>
            {
                new HistoryDevicePointValue { MAC = mac, Index = 2, Value = "21.5", Time = t0.AddMinutes(10) },
                new HistoryDevicePointValue { MAC = mac, Index = 1, Value = "55", Time = t0 },
                new HistoryDevicePointValue { MAC = mac, Index = 1, Value = "56", Time = t0.AddDays(1) },
                new HistoryDevicePointValue { MAC = "other" + mac, Index = 1, Value = "9", Time = t0 },
            };
            Assert.True(HistoryPointValueHelper.Single.SaveHistoryDevicePointValues(saved));

            var day = HistoryPointValueHelper.Single.GetHistoryDevicePointValues(mac, t0.Date, t0.Date.AddDays(1).AddSeconds(-1));
            Assert.Equal(new[] { 1, 2 }, day.Select(v => v.Index).ToArray());
            Assert.Equal(new[] { "55", "21.5" }, day.Select(v => v.Value).ToArray());
            Assert.Equal(t0, day[0].Time);
            Assert.All(day, v => Assert.Equal(mac, v.MAC));

            // Both ends are included.
            var edges = HistoryPointValueHelper.Single.GetHistoryDevicePointValues(mac, t0, t0.AddDays(1));
            Assert.Equal(3, edges.Count);
            Assert.Empty(HistoryPointValueHelper.Single.GetHistoryDevicePointValues(mac, t0.AddDays(2), t0.AddDays(3)));
        }
    }
}
