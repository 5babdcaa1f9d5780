using System;
using System.Runtime.InteropServices;
using LanraBex.DeviceAPI;
using Xunit;

namespace Tests.DeviceAPI
{
    /// <summary>
    /// The marshalled layouts the SDK calls hand to the native side.
    /// </summary>
    public class StructLayoutTests
    {
        // Sizes the source comments give for the structs passed to the SDK.
        [Theory]
        [InlineData(typeof(SocketSettingStruct), 2052)]
        [InlineData(typeof(SearchNetworkDeviceInfo), 36)]
        [InlineData(typeof(SearchSerialPortDeviceInfo), 30)]
        [InlineData(typeof(CascadeDeviceInfo), 4)]
        [InlineData(typeof(SearchCascadeDeviceInfo), 4 + 255 * 4)]
        [InlineData(typeof(KndHandleType), 6)]
        [InlineData(typeof(DvcConfig_Reg), 6)]
        [InlineData(typeof(TcpConnectW), 4 + 128 + 7 * 4)]
        [InlineData(typeof(snmp_point_des), 12)]
        [InlineData(typeof(snmp_point_des_node), 24)]
        public void SdkStructs_HaveTheSizesTheirCommentsGive(Type type, int size)
        {
            Assert.Equal(size, Marshal.SizeOf(type));
        }

        // 022 fills the extension area with a 936-byte (network, socket) or 972-byte (serial)
        // block, so the C2000 records must declare exactly those tails, and every layout written
        // into a tail must fit in it.
        [Theory]
        [InlineData(typeof(C2000NETSETTING), 936)]
        [InlineData(typeof(C2000SOCKETSETTING), 936)]
        [InlineData(typeof(C2000COMSETTING), 972)]
        public void C2000SettingRecords_EndInTheExtensionBlockTheCallersWrite(Type type, int tail)
        {
            var marshalAs = (MarshalAsAttribute)Attribute.GetCustomAttribute(type.GetField("pbUnused"), typeof(MarshalAsAttribute));
            int offset = Marshal.OffsetOf(type, "pbUnused").ToInt32();
            Assert.Equal(tail, marshalAs.SizeConst);
            Assert.Equal(1024, offset + tail);
            Assert.Equal(1024, Marshal.SizeOf(type));
        }

        [Fact]
        public void ExtensionLayouts_FitTheirRecordTails()
        {
            Assert.True(Marshal.SizeOf(typeof(CJ08B06K23_Modbus_Info)) <= 936);
            Assert.True(Marshal.SizeOf(typeof(E232_Modbus_Info)) <= 936);
            Assert.True(Marshal.SizeOf(typeof(ModbusInfo)) <= 936);
            Assert.True(Marshal.SizeOf(typeof(C2000_E210TU_SETTING)) <= 936);
            Assert.True(Marshal.SizeOf(typeof(B2_SWH0101_EB1_SETTING)) <= 972);
            Assert.True(Marshal.SizeOf(typeof(C2000COMSTATUS)) - Marshal.OffsetOf(typeof(C2000COMSTATUS), "pbUnused").ToInt32()
                >= Marshal.SizeOf(typeof(B2_SWH0101_EB1_SETTING)));
        }

        // A serial record built as DeviceConvertor builds it (Wi-Fi block copied into a zeroed
        // 972-byte tail) survives the trip to native memory and back.
        [Fact]
        public void ComSetting_CarriesItsWifiBlockThroughMarshalling()
        {
            var wifi = new B2_SWH0101_EB1_SETTING { m_nNetworkMode = 2, m_nApChannel = 6, m_ApSsid = "ap-ssid", m_StaPwd = "sta-pwd" };
            byte[] wifiBytes = ToBytes(wifi);
            var record = new C2000COMSETTING
            {
                nComIndex = 1,
                nBaudrate = 115200,
                pbInceptBytes = new byte[4] { 0xAA, 0, 0, 0 },
                pbTermBytes = new byte[4],
                pbUnused = new byte[972]
            };
            Array.Copy(wifiBytes, record.pbUnused, wifiBytes.Length);

            var back = FromBytes<C2000COMSETTING>(ToBytes(record));
            var wifiBack = FromBytes<B2_SWH0101_EB1_SETTING>(back.pbUnused);

            Assert.Equal(115200, back.nBaudrate);
            Assert.Equal(0xAA, back.pbInceptBytes[0]);
            Assert.Equal("ap-ssid", wifiBack.m_ApSsid);
            Assert.Equal("sta-pwd", wifiBack.m_StaPwd);
            Assert.Equal(6u, wifiBack.m_nApChannel);
        }

        // Callers match search results against MACs like "00:11:22:33:44:55" (17 characters), so
        // the MAC field must hold them whole.
        [Fact]
        public void DeviceInfo_KeepsTheWholeColonSeparatedMac()
        {
            var info = new DEVICEINFO { strMAC = "00:11:22:AA:BB:CC", strIP = "192.168.100.200", dwModel = 0x25F, strName = "server-1" };

            var back = FromBytes<DEVICEINFO>(ToBytes(info));

            Assert.Equal("00:11:22:AA:BB:CC", back.strMAC);
            Assert.Equal("192.168.100.200", back.strIP);
            Assert.Equal(0x25Fu, back.dwModel);
            Assert.Equal("server-1", back.strName);
        }

        private static byte[] ToBytes(object value)
        {
            int size = Marshal.SizeOf(value);
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(value, ptr, false);
                byte[] bytes = new byte[size];
                Marshal.Copy(ptr, bytes, 0, size);
                return bytes;
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        private static T FromBytes<T>(byte[] bytes)
        {
            int size = Marshal.SizeOf(typeof(T));
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(bytes, 0, ptr, size);
                return (T)Marshal.PtrToStructure(ptr, typeof(T));
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }
    }
}
