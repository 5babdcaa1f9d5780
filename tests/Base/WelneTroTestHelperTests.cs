using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using WelneTro;
using Xunit;

namespace Tests.Base
{
    public class WelneTroTestHelperTests
    {
        // The day file is "<app name>.yyyy-MM-dd.Log" in <base>/<folder>; without MONO_IOMAP the
        // backslash-joined path lands beside it as one literal file name.
        private static string[] ReadDayLog(string folder)
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
            string suffix = "." + DateTime.Now.ToString("yyyy-MM-dd") + ".Log";
            string dir = Path.Combine(baseDir, folder);
            string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir, "*" + suffix) : new string[0];
            if (files.Length == 0)
            {
                files = Directory.GetFiles(baseDir, folder + "\\*" + suffix);
            }
            Assert.NotEmpty(files);
            return files.SelectMany(f => File.ReadAllLines(f, System.Text.Encoding.Default)).ToArray();
        }

        [Fact]
        public void OutputLogWritesLevelledLinesToTheDayLog()
        {
            string marker = Guid.NewGuid().ToString();
            TestHelper.OutputLog("warn " + marker, LogLevel.Warn);
            TestHelper.OutputErrorLog("error " + marker);
            TestHelper.OutputMsg("msg " + marker);

            string[] lines = ReadDayLog("Log");
            Assert.Contains(lines, l => l.EndsWith("  W  warn " + marker));
            Assert.Contains(lines, l => l.EndsWith("  E  error " + marker));
            Assert.Contains(lines, l => l.EndsWith("  D  msg " + marker));
            Assert.Contains(lines, l => l.StartsWith(DateTime.Now.ToString("yyyy-MM-dd")) && l.Contains(marker));
        }

        [Fact]
        public void OpLogItemWritesOneJsonLineToTheOperationLog()
        {
            string marker = Guid.NewGuid().ToString();
            new OpLogItem("TestSource", 255).SetContent(marker).Write(LogLevel.Info);

            string line = ReadDayLog("OperationLog").Single(l => l.Contains(marker));
            Assert.Contains("  I  ", line);
            JObject json = JObject.Parse(line.Substring(line.IndexOf('{')));
            Assert.Equal(marker, (string)json["Content"]);
            Assert.Equal("0xFF", (string)json["CommandID"]);
            Assert.Equal("TestSource", (string)json["Source"]);
            Assert.True((int)json["OpTimeSpan"] >= 0);
            Assert.Equal(new[] { "CommandID", "Content", "OpTimeSpan", "Source" }, json.Properties().Select(p => p.Name));
        }

        [Fact]
        public void QueueExecuterStartsWhenAnotherThreadAddedBeforeTheCheck()
        {
            var done = new System.Collections.Generic.List<int>();
            var executer = new QueueExecuter<int>(i => done.Add(i), false);
            // Stands for a second thread's AddItem that has added its item but not yet run its check.
            var items = (System.Collections.Generic.List<int>)typeof(QueueExecuter<int>)
                .GetField("m_tItemList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(executer);
            items.Add(1);

            executer.AddItem(2);

            Assert.Equal(new[] { 1, 2 }, done);
        }
    }
}
