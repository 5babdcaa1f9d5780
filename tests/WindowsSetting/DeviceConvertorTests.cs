using System.Linq;
using System.Runtime.InteropServices;
using LanraBex.DeviceAPI;
using LanraBex.Entity;
using LanraBex.Windows.Common;
using Xunit;

namespace Tests.WindowsSetting
{
    public class DeviceConvertorTests
    {
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        private struct Sample
        {
            public byte Flag;
            public int Value;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string Name;
        }

        [Fact]
        public void IPAddress_UIntRoundTrip_InBothByteOrders()
        {
            uint ip = DeviceConvertor.IPStringToUInt("192.168.1.10", false);
            Assert.Equal(0x0A01A8C0u, ip);
            Assert.Equal("192.168.1.10", DeviceConvertor.UIntToIPString(ip, false));

            uint reversed = DeviceConvertor.IPStringToUInt("192.168.1.10", true);
            Assert.Equal(0xC0A8010Au, reversed);
            Assert.Equal("192.168.1.10", DeviceConvertor.UIntToIPString(reversed, true));
            // Missing parts are zero; an empty address is 0.
            Assert.Equal("10.1.0.0", DeviceConvertor.UIntToIPString(DeviceConvertor.IPStringToUInt("10.1", false), false));
            Assert.Equal(0u, DeviceConvertor.IPStringToUInt("", true));
        }

        [Fact]
        public void ConvertToBCD_AndVersionText()
        {
            Assert.Equal(25, DeviceConvertor.ConvertToBCD(0x25));
            Assert.Equal(9, DeviceConvertor.ConvertToBCD(0x09));
            // BCD models print 0x00011203 as 1.12.3; the listed non-BCD models as 1.18.3.
            Assert.Equal("1.12.3", DeviceConvertor.GetVersion(0x00011203, 0x25F));
            Assert.Equal("1.18.3", DeviceConvertor.GetVersion(0x00011203, 0x310));
        }

        [Fact]
        public void M208IP_SetThroughTheBaseType_IsTheOneWrittenBack()
        {
            NetWorkParameters parameters = DeviceConvertor.NetWorkInfoToNetWorkParameters(new M208_V1_7() { m_dwIP = 0x0A01A8C0 });
            Assert.Equal("192.168.1.10", parameters.DwIP);

            parameters.DwIP = "192.168.1.20";
            Assert.Equal(0x1401A8C0u, DeviceConvertor.NetWorkParametersToNetWorkInfo((M208NetWorkParameters)parameters).m_dwIP);
        }

        [Fact]
        public void StructBytes_RoundTrip()
        {
            Sample sample = new Sample() { Flag = 7, Value = 0x01020304, Name = "COM1" };

            byte[] bytes = DeviceConvertor.StructToBytes(sample);

            Assert.Equal(13, bytes.Length);
            Assert.Equal(new byte[] { 7, 4, 3, 2, 1, (byte)'C', (byte)'O', (byte)'M', (byte)'1', 0 }, bytes.Take(10).ToArray());
            Sample back = (Sample)DeviceConvertor.BytesToStruct(bytes, typeof(Sample));
            Assert.Equal(sample.Flag, back.Flag);
            Assert.Equal(sample.Value, back.Value);
            Assert.Equal("COM1", back.Name);
        }

        [Fact]
        public void E210TUSocketPorts_AreWrittenInTheByteOrderTheyAreReadIn()
        {
            SocketParameters socket = new SocketParameters() { E210UDPIpAddr = "10.0.0.1", NE210UDPStartPort = 8080, NE210UDPPortCount = 4 };

            C2000SOCKETSETTING record = DeviceConvertor.SocketParametersToSocketInfo(socket, 606);

            // The start port follows the 20-byte address in network byte order: 00 00 1F 90.
            Assert.Equal(new byte[] { 0, 0, 0x1F, 0x90 }, record.pbUnused.Skip(20).Take(4).ToArray());
            SocketParameters back = DeviceConvertor.SocketInfoToSocketParameters(record);
            Assert.Equal(8080, back.NE210UDPStartPort);
            Assert.Equal(4, back.NE210UDPPortCount);
        }
    }
}
