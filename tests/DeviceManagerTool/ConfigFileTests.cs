using System;
using System.IO;
using WelneTro.DeviceManagerTool;
using WelneTro.DeviceManagerTool.Common;
using Xunit;

namespace Tests.DeviceManagerTool
{
    /// <summary>
    /// Settings files under Config/: DTU model names (the DTU serial search names what it finds
    /// from GPRSDTUDeviceConfig.xml) and the UI flags (UI.xml decides the help menu item).
    /// </summary>
    public class ConfigFileTests
    {
        static string ConfigPath(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", name);
        }

        [Fact]
        public void DtuModelNames_ReadByDecimalOrHexId_FirstEntryWins()
        {
            Directory.CreateDirectory(ConfigPath(""));
            File.WriteAllText(ConfigPath("GPRSDTUDeviceConfig.xml"),
@"<GPRSDTUDeviceConfig>
  <Device Model=""0x1A"" Name=""DTU-26"" />
  <Device Model=""27"" Name="" DTU-27 "" />
  <Device Model=""27"" Name=""duplicate"" />
  <Device Model=""0"" Name=""none"" />
</GPRSDTUDeviceConfig>");

            var helper = GPRSDTUDeviceConfigHelper.Single;
            Assert.Equal("DTU-26", helper.GetGPRSDTUDeviceConfig(26).DeviceModelName);
            Assert.Equal("DTU-27", helper.GetGPRSDTUDeviceConfig(27).DeviceModelName);
            Assert.Null(helper.GetGPRSDTUDeviceConfig(0));
            Assert.Null(helper.GetGPRSDTUDeviceConfig(99));
        }

        [Fact]
        public void UiFlags_OnlyAZeroHides()
        {
            string file = ConfigPath("UI.xml");
            string shipped = File.Exists(file) ? File.ReadAllText(file) : null;
            try
            {
                File.WriteAllText(file, "<UI><ShowHelp>0</ShowHelp><ShowAD> 1 </ShowAD></UI>");
                Assert.False(UIConfigHelper.Single.GetShowHelp());
                Assert.True(UIConfigHelper.Single.GetShowAD());

                File.WriteAllText(file, "<UI><ShowHelp>no</ShowHelp></UI>");
                Assert.True(UIConfigHelper.Single.GetShowHelp());
                Assert.True(UIConfigHelper.Single.GetShowAD());
            }
            finally
            {
                if (shipped != null) File.WriteAllText(file, shipped); else File.Delete(file);
            }
        }
    }
}
