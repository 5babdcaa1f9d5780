using LanraBex.Entity;
using LanraBex.Windows.Common;
using Xunit;

namespace Tests.WindowsSetting
{
    /// <summary>
    /// Reads the Config\DeviceConfig.xml that 022 ships to the output folder.
    /// </summary>
    public class DeviceModelManagerTests
    {
        [Fact]
        public void ModelConfig_IsReadFromDeviceConfigXml()
        {
            DeviceModelConfigInfo config = DeviceModelManager.Singleton.GetModelConfig(784);

            Assert.Equal(1001, config.SettingType);
            Assert.Equal(524, config.SettingDataLength);
            Assert.Equal(1, config.ComCount);
            Assert.True(config.IsVerifyPassword);
            // Custom-format models without VerifyPasswordVersion get "1.0".
            Assert.Equal("1.0", config.VerifyPasswordVersion);
            // An unknown model gets a default configuration with three work modes.
            Assert.Equal(3, DeviceModelManager.Singleton.GetModelConfig(0x7FFF).ComWorkModeList.Count);
        }

        [Fact]
        public void IsVerifyC2000Password_FollowsConfigFlagAndVersion()
        {
            DeviceModelManager manager = DeviceModelManager.Singleton;

            Assert.True(manager.IsVerifyC2000Password(784, "1.0.3"));
            Assert.True(manager.IsVerifyC2000Password(784, ""));
            Assert.False(manager.IsVerifyC2000Password(784, "0.9"));
            // An unconfigured model verifies from version 2 on.
            Assert.False(manager.IsVerifyC2000Password(0x7FFF, "1.9"));
            Assert.True(manager.IsVerifyC2000Password(0x7FFF, "2.0.1"));
        }

        [Fact]
        public void IsSettingComCode_BySettingTypeAndHexVersion()
        {
            DeviceModelManager manager = DeviceModelManager.Singleton;

            // Setting type 1004 models other than 4098 and all 1001 models outside 0x1000-0x1300.
            Assert.False(manager.IsSettingComCode(4098, "4.0.0.0"));
            Assert.False(manager.IsSettingComCode(784, "4.0.0.0"));
            // Unconfigured models in 0x1000-0x1300 need firmware 4.0.0.0 or later (hex parts).
            Assert.True(manager.IsSettingComCode(0x1100, "4.0.0.0"));
            Assert.True(manager.IsSettingComCode(0x1100, "4.0.A"));
            Assert.False(manager.IsSettingComCode(0x1100, "3.F.F.F"));
            Assert.False(manager.IsSettingComCode(0x1100, ""));
            // 0x225 needs 4.0.6.0.
            Assert.False(manager.IsSettingComCode(0x225, "4.0.5"));
            Assert.True(manager.IsSettingComCode(0x225, "4.0.6"));
            // A part that is not hex is swallowed as false.
            Assert.False(manager.IsSettingComCode(0x1100, "4.x"));
        }
    }
}
