using LanraBex.Windows.Common;
using Xunit;

namespace Tests.WindowsSetting
{
    public class DeviceSettingManagerTests
    {
        [Fact]
        public void VersionCompare_DeviceNotOlderThanConfig()
        {
            DeviceSettingManager manager = DeviceSettingManager.Singleton;

            Assert.True(manager.VersionCompare("4.1.0.0", "4.1.0.0"));
            Assert.True(manager.VersionCompare("", "1.0"));
            Assert.True(manager.VersionCompare("1.2", "1.3"));
            Assert.True(manager.VersionCompare("1.2", "1.2.0.0"));
            Assert.False(manager.VersionCompare("4.3.5.0", "4.3.0.9"));
            Assert.False(manager.VersionCompare("2.10", "2.9"));
            // Parts that are not decimal bytes are read as hex: "1A" is 26, above 20.
            Assert.True(manager.VersionCompare("1.20", "1.1A"));
            // Neither decimal nor hex: the comparison fails.
            Assert.False(manager.VersionCompare("1.0", "1.xyz"));
        }
    }
}
