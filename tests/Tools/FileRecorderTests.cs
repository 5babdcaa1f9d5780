using System;
using System.IO;
using System.Text;
using Tool.Framework;
using Xunit;

namespace Tests.Tools
{
    public class FileRecorderTests
    {
        [Fact]
        public void Records_AreAppendedToTheFileAsTheRecordBoxShowsThem()
        {
            string path = Path.Combine(Path.GetTempPath(), "FileRecorderTests_" + Guid.NewGuid().ToString("N") + ".txt");
            try
            {
                IRecorder recorder = new FileRecorder(path);
                recorder.AddLog("Listening 127.0.0.1:46001");
                recorder.AddRecord("from 127.0.0.1:5000  2024-01-02 03:04:05", "3bytes", "01 02 03", null);
                recorder.AddRecord("04 05", " ");

                string nl = Environment.NewLine;
                Assert.Equal("Listening 127.0.0.1:46001" + nl + "from 127.0.0.1:5000  2024-01-02 03:04:05  3bytes" + nl + "01 02 03 04 05",
                    File.ReadAllText(path, Encoding.UTF8));

                // A second recorder on the same file keeps what is there.
                new FileRecorder(path).AddLog("again");
                Assert.EndsWith("04 05" + nl + "again", File.ReadAllText(path, Encoding.UTF8));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
