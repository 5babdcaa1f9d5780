using System;
using System.Collections.Generic;
using System.IO;
using LanraBex.Entity;
using LanraBex.Windows.Common;
using Xunit;

namespace Tests.WindowsSetting
{
    public class DevicePointConfigManagerTests
    {
        [Fact]
        public void RelationFile_IsReadPerDevicePoint()
        {
            string file = Path.Combine(Path.GetTempPath(), "relation_" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file,
                "<Relation>" +
                "<DevicePoint Index=\"2\" Address=\"40\" Count=\"2\" Type=\"float\" IsReverse=\"true\" Ratio=\"0.1\" ReadCommand=\"3\" WriteMultipleCommand=\"16\" IsWriteProtection=\"true\" />" +
                "<DevicePoint Index=\"1\" Address=\"10\" Count=\"1\" Type=\"UShort\" IsReverse=\"true\" ConversionType=\"1\" MaxValue=\"65535\" IsSupportHideData=\"true\" />" +
                "<DevicePoint Index=\"1\" Address=\"99\" />" +
                "<DevicePoint Index=\"3\" Address=\"not a number\" />" +
                "<DevicePoint Index=\"4\" Type=\"NoSuchType\" Bit=\"5\" />" +
                "<DevicePoint Address=\"7\" />" +
                "</Relation>");
            try
            {
                DevicePointConfigInfo config = DevicePointConfigManager.Single.GetDevicePointConfigInfo(0x7FFF);
                Assert.Equal(-1, config.VersionPoint);
                config.RelationFile = file;

                Dictionary<int, DevicePointRelationInfo> list = DevicePointConfigManager.Single.GetDevicePointRelationInfoList(config);

                Assert.Equal(new[] { 1, 2, 4 }, list.Keys);
                DevicePointRelationInfo point = list[2];
                Assert.Equal((ushort)40, point.StartAddress);
                Assert.Equal((ushort)2, point.AddressCount);
                Assert.Equal(FieldType.Float, point.DevicePointType);
                Assert.Equal(DataConversionType.Revert, point.ConversionType);
                Assert.Equal(0.1, point.Ratio);
                Assert.Equal(3, point.ReadCommand);
                Assert.Equal(16, point.WriteMultipleCommand);
                Assert.True(point.IsWriteProtection);
                // The first entry of an index wins; ConversionType overrides IsReverse.
                Assert.Equal((ushort)10, list[1].StartAddress);
                Assert.Equal(DataConversionType.HighRegister, list[1].ConversionType);
                Assert.Equal(65535u, list[1].MaxValue);
                Assert.True(list[1].IsSupportHide);
                // An unknown type falls back to Int.
                Assert.Equal(FieldType.Int, list[4].DevicePointType);
                Assert.Equal(5, list[4].Bit);
                Assert.Empty(DevicePointConfigManager.Single.GetDevicePointRelationInfoList(new DevicePointConfigInfo()));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
