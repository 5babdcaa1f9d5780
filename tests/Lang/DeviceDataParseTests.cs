using System;
using System.Collections.Generic;
using LanraBex.Entity;
using Xunit;

namespace Tests.Lang
{
    public class DeviceDataParseTests
    {
        [Fact]
        public void IpMacAndStrings_RoundTrip()
        {
            int offset = 2;
            byte[] ipData = new byte[] { 0xAA, 0xBB, 192, 168, 1, 10 };
            Assert.Equal("192.168.1.10", DeviceDataParse.BytesToIPString(ipData, ref offset));
            Assert.Equal(6, offset);
            Assert.Equal(new byte[] { 192, 168, 1, 10 }, DeviceDataParse.IPStringToBytes("192.168.1.10"));
            offset = 0;
            Assert.Equal(DeviceDataParse.IPStringToInt("192.168.1.10"), DeviceDataParse.BytesToIntIP(DeviceDataParse.IPStringToBytes("192.168.1.10"), ref offset));
            Assert.Equal("10.1.168.192", DeviceDataParse.UIntToIPString((uint)DeviceDataParse.IPStringToInt("192.168.1.10")));

            byte[] mac = DeviceDataParse.MACStringToBytes("00:1A:2b:3C:4D:FF");
            Assert.Equal(new byte[] { 0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0xFF }, mac);
            Assert.Equal("00:1A:2B:3C:4D:FF", DeviceDataParse.BytesToMACString(mac));
            Assert.Equal("0A:1B:00:00:00:00", DeviceDataParse.BytesToMACString(new byte[] { 0x0A, 0x1B }));

            // GB2312 and UTF-8 fixed-length strings; the last byte is the terminator.
            byte[] gb = DeviceDataParse.StringToBytes("设备A", 8);
            Assert.Equal(8, gb.Length);
            offset = 0;
            Assert.Equal("设备A", DeviceDataParse.ReadString(gb, ref offset, 8));
            Assert.Equal(8, offset);
            offset = 0;
            Assert.Equal("ABC", DeviceDataParse.ReadString(DeviceDataParse.StringToBytes("ABCDE", 4), ref offset, 4));
            offset = 0;
            Assert.Equal("设备", DeviceDataParse.ReadStringByUTF8(DeviceDataParse.StringToUTF8Bytes("设备", 10), ref offset, 10));
        }

        [Fact]
        public void FieldTypeValues_RoundTripThroughObjectToBytesAndBytesToObject()
        {
            var cases = new List<Tuple<FieldType, object, int>>
            {
                Tuple.Create(FieldType.Byte, (object)(byte)200, 1),
                Tuple.Create(FieldType.UShort, (object)(ushort)0xBEEF, 2),
                Tuple.Create(FieldType.Short, (object)(short)-1234, 2),
                Tuple.Create(FieldType.UInt, (object)4000000000u, 4),
                Tuple.Create(FieldType.Int, (object)(-123456789), 4),
                Tuple.Create(FieldType.ULong, (object)18000000000000000000ul, 8),
                Tuple.Create(FieldType.Long, (object)(-9000000000000000000L), 8),
                Tuple.Create(FieldType.Double, (object)1234.5678, 8),
                Tuple.Create(FieldType.Float, (object)3.25f, 4),
                Tuple.Create(FieldType.Bool, (object)true, 2),
                Tuple.Create(FieldType.IP, (object)"10.0.0.254", 4),
                Tuple.Create(FieldType.String, (object)"COM1", 8),
                Tuple.Create(FieldType.Model, (object)(ushort)2000, 2),
            };
            foreach (bool reverse in new[] { false, true })
            {
                foreach (var c in cases)
                {
                    byte[] bytes = DeviceDataParse.ObjectToBytes(c.Item2, c.Item1, reverse, c.Item3);
                    Assert.Equal(c.Item3, bytes.Length);
                    int offset = 0;
                    object back = DeviceDataParse.BytesToObject(bytes, c.Item3, ref offset, c.Item1, reverse);
                    Assert.Equal(c.Item2, back);
                    Assert.Equal(c.Item3, offset);
                }
            }

            // Big-endian on the wire when reversed.
            Assert.Equal(new byte[] { 0x12, 0x34 }, DeviceDataParse.ObjectToBytes("4660", FieldType.UShort, true));
            // A ratio divides on write and multiplies on read.
            byte[] scaled = DeviceDataParse.ObjectToBytes(12.5, FieldType.Int, false, 0, 0.5);
            Assert.Equal(BitConverter.GetBytes(25), scaled);
            // A division landing just below the integer is rounded, not cut.
            Assert.Equal(new byte[] { 23, 0 }, DeviceDataParse.ObjectToBytes("2.3", FieldType.UShort, false, 2, 0.1));
            int pos = 0;
            Assert.Equal(12.5, DeviceDataParse.BytesToObject(scaled, 4, ref pos, FieldType.Int, false, 0.5));
            // Text that does not parse is written as zero.
            Assert.Equal(new byte[] { 0, 0, 0, 0 }, DeviceDataParse.ObjectToBytes("abc", FieldType.UInt, false));

            pos = 0;
            Assert.Equal("06:05:04:03:02:01", DeviceDataParse.BytesToObject(new byte[] { 1, 2, 3, 4, 5, 6 }, 6, ref pos, FieldType.MAC, true));
            pos = 0;
            Assert.Equal("1.3", DeviceDataParse.BytesToObject(new byte[] { 0x03, 0x01 }, 2, ref pos, FieldType.Version, true));
            pos = 0;
            Assert.Equal(115200u, DeviceDataParse.BytesToObject(new byte[] { 0x00, 0x01, 0xC2, 0x00 }, 4, ref pos, FieldType.Baudrate, true));
            pos = 0;
            Assert.Equal((ushort)9600, DeviceDataParse.BytesToObject(DeviceDataParse.ObjectToBytes(9600, FieldType.Baudrate, false), 2, ref pos, FieldType.UShort, false));
        }

        [Fact]
        public void OneByteBoolAndFourByteBaudrate_RoundTrip()
        {
            int pos = 0;
            Assert.Equal(true, DeviceDataParse.BytesToObject(new byte[] { 1 }, 1, ref pos, FieldType.Bool, false));
            Assert.Equal(1, pos);

            byte[] baud = DeviceDataParse.ObjectToBytes(115200, FieldType.Baudrate, false, 4);
            Assert.Equal(BitConverter.GetBytes(115200), baud);
            pos = 0;
            Assert.Equal(115200u, DeviceDataParse.BytesToObject(baud, 4, ref pos, FieldType.Baudrate, false));
        }
    }
}
