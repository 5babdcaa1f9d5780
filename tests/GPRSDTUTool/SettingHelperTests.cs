using System;
using System.IO;
using LanraBex.GPRSDTUTool.Controls;
using Xunit;

namespace Tests.GPRSDTUTool
{
    /// <summary>
    /// The tool's Config/SettingInfo.xml beside the program: kept as it was around each test.
    /// </summary>
    public class SettingFileScope : IDisposable
    {
        public static string FilePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "SettingInfo.xml"); }
        }

        private readonly byte[] m_original;
        private readonly SettingInfo m_originalSetting;

        public SettingFileScope()
        {
            m_original = File.Exists(FilePath) ? File.ReadAllBytes(FilePath) : null;
            m_originalSetting = SettingHelper.Single.GetSettingInfo();
        }

        /// <summary>A helper that reads the file now, as the next start of the program does.</summary>
        public static SettingHelper LoadAgain()
        {
            return (SettingHelper)Activator.CreateInstance(typeof(SettingHelper), true);
        }

        public void Dispose()
        {
            SettingHelper.Single.Save(m_originalSetting);
            if (m_original != null)
            {
                File.WriteAllBytes(FilePath, m_original);
            }
            else
            {
                File.Delete(FilePath);
            }
        }
    }

    public class SettingHelperTests
    {
        [Fact]
        public void Save_WritesTheFile_AndTheNextStartReadsTheSameSettings()
        {
            using (new SettingFileScope())
            {
                SettingInfo info = new SettingInfo { ServerIP = "192.168.10.20", ServerPort = 48050, UpgradeServerIP = "192.168.10.21", UpgradePort = 48052 };
                Assert.True(SettingHelper.Single.Save(info));
                Assert.Equal(48050, SettingHelper.Single.GetSettingInfo().ServerPort);

                SettingInfo read = SettingFileScope.LoadAgain().GetSettingInfo();
                Assert.Equal("192.168.10.20", read.ServerIP);
                Assert.Equal(48050, read.ServerPort);
                Assert.Equal("192.168.10.21", read.UpgradeServerIP);
                Assert.Equal(48052, read.UpgradePort);
            }
        }

        [Fact]
        public void MissingFileOrUnreadablePort_GivesTheDefaults()
        {
            using (new SettingFileScope())
            {
                File.Delete(SettingFileScope.FilePath);
                SettingInfo read = SettingFileScope.LoadAgain().GetSettingInfo();
                Assert.Equal("127.0.0.1", read.ServerIP);
                Assert.Equal(30350, read.ServerPort);
                Assert.Equal(30352, read.UpgradePort);

                File.WriteAllText(SettingFileScope.FilePath, "<Config><ServerIP> 10.1.1.9 </ServerIP><ServerPort>abc</ServerPort></Config>");
                read = SettingFileScope.LoadAgain().GetSettingInfo();
                Assert.Equal("10.1.1.9", read.ServerIP);
                Assert.Equal(30350, read.ServerPort);
                Assert.Equal(30352, read.UpgradePort);
            }
        }

        [Fact]
        public void FailedSave_KeepsTheSettingsInUse()
        {
            using (new SettingFileScope())
            {
                Assert.True(SettingHelper.Single.Save(new SettingInfo { ServerIP = "10.1.1.7", ServerPort = 48060, UpgradeServerIP = "10.1.1.7", UpgradePort = 48062 }));

                Assert.False(SettingHelper.Single.Save(new SettingInfo { ServerIP = null, ServerPort = 1 }));
                SettingInfo inUse = SettingHelper.Single.GetSettingInfo();
                Assert.Equal("10.1.1.7", inUse.ServerIP);
                Assert.Equal(48060, inUse.ServerPort);
                Assert.Equal(48060, SettingFileScope.LoadAgain().GetSettingInfo().ServerPort);
            }
        }
    }
}
