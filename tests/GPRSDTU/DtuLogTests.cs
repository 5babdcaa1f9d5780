using System;
using System.Collections.Generic;
using LanraBex.GPRSDTUService.DTUCommunication;
using LanraBex.GPRSDTUService.Processing;
using WelneTro;
using Xunit;

namespace Tests.GPRSDTU
{
    [Collection("GPRSDTU")]
    public class DtuLogTests
    {
        [Fact]
        public void LogUpload_IsStoredInTheDatabase_AndAnsweredWithItsCount()
        {
            const ulong serial = 0x2008151433010010;
            DateTime time = DateTime.Now.AddSeconds(-30);
            time = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second);
            string content = "连接事件 " + Guid.NewGuid().ToString("N");
            List<GPRSDTULog> logs = new List<GPRSDTULog>
            {
                new GPRSDTULog { LogType = 3, LogTime = time, LogContent = content },
                new GPRSDTULog { LogType = 17, LogTime = time.AddSeconds(1), LogContent = "it's" },
            };
            using (FakeDtu dtu = new FakeDtu())
            {
                Assert.NotNull(dtu.Register(serial));
                dtu.Send(FakeDtu.NewBag(0xFF15, serial, logs));

                DTUMessageBag ff16 = dtu.Receive(0xFF16);
                Assert.NotNull(ff16);
                Assert.Equal((ushort)2, ff16.MessageData[0]);
            }

            List<GPRSDTULog> stored = DeviceLogManager.Single.GetLog(serial, time.AddSeconds(-1), time.AddSeconds(2));
            Assert.Equal(2, stored.Count);
            Assert.Contains(stored, l => l.LogType == 3 && l.LogTime == time && l.LogContent == content);
            Assert.Contains(stored, l => l.LogType == 17 && l.LogContent == "it's");
        }
    }
}
