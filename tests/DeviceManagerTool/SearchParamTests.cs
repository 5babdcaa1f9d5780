using System;
using System.Collections.Generic;
using System.IO;
using WelneTro.DeviceManagerTool;
using Xunit;

namespace Tests.DeviceManagerTool
{
    /// <summary>
    /// Serial search parameters (SerialPortParamSettingDialog saves, MainWindow and the serial
    /// search read them back from Config/SerialPortSearchParam.xml).
    /// </summary>
    public class SearchParamTests
    {
        static string File_
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "SerialPortSearchParam.xml"); }
        }

        [Fact]
        public void SavedParameters_AreReadBack_BadEntriesFallBackToDefaults()
        {
            var saved = new SerialPortSearchParam
            {
                Com = 7, Baudrate = -1, Parity = 2, DataBit = 7, StopBit = 2,
                StartAddress = 3, EndAddress = 200, TimeOut = 300,
                SearchProtocolTypeList = new List<int> { 1, 2 },
                StopSearchingWhenSearchOne = true
            };
            SearchParamManager.Single.SaveSerialPortSearchParam(saved);

            var read = SearchParamManager.Single.GetSerialPortSearchParam();
            Assert.Equal(7, read.Com);
            Assert.Equal(-1, read.Baudrate);
            Assert.Equal(2, read.Parity);
            Assert.Equal(7, read.DataBit);
            Assert.Equal(2, read.StopBit);
            Assert.Equal(3, read.StartAddress);
            Assert.Equal(200, read.EndAddress);
            Assert.Equal(300, read.TimeOut);
            Assert.Equal(new[] { 1, 2 }, read.SearchProtocolTypeList);
            Assert.True(read.StopSearchingWhenSearchOne);

            File.WriteAllText(File_, "<SerialPortSearchParam><Com>x</Com><EndAddress>20</EndAddress></SerialPortSearchParam>");
            read = SearchParamManager.Single.GetSerialPortSearchParam();
            var defaults = new SerialPortSearchParam();
            Assert.Equal(defaults.Com, read.Com);
            Assert.Equal(20, read.EndAddress);
            Assert.Empty(read.SearchProtocolTypeList);

            File.Delete(File_);
            Assert.Equal(defaults.Baudrate, SearchParamManager.Single.GetSerialPortSearchParam().Baudrate);
        }
    }
}
