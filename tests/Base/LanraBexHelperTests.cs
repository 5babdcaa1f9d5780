using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests.Base
{
    public class LanraBexHelperTests
    {
        [Fact]
        public void WriteLog_AppendsXorEncodedLineToDayLog()
        {
            string marker = "day log " + Guid.NewGuid();
            LanraBex.Helper.TestHelper.WriteLog(marker);

            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            string name = DateTime.Now.ToString("yyyyMMdd") + ".log";
            string file = new[] { Path.Combine(baseDir, "Log", name), baseDir + "Log\\" + name }.First(File.Exists);
            byte[] raw = File.ReadAllBytes(file);
            string text = System.Text.Encoding.Default.GetString(raw.Select(b => (byte)(b ^ 0xff)).ToArray());
            Assert.Contains(marker, text);
            Assert.DoesNotContain(marker, System.Text.Encoding.Default.GetString(raw));
        }
    }
}
