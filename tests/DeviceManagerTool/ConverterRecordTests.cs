using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WelneTro.Communication.CheckCodeAlgorithm;
using WelneTro.DeviceManagerTool.Converter;
using Xunit;

namespace Tests.DeviceManagerTool
{
    /// <summary>
    /// Converter models 770-774 (ConverterHelper): child-device records are written with a CRC16AC
    /// over their fields and read back in a row; device-type records are 40 bytes with a GBK name.
    /// </summary>
    public class ConverterRecordTests
    {
        [Fact]
        public void ChildDeviceRecords_WriteWithCrc_AndReadBackInARow()
        {
            var first = new ConverterChildDeviceInfo { Id = 7, DeviceType = 3, Address = 17, Channel = 2 };
            var second = new ConverterChildDeviceInfo { Id = 8, DeviceType = 4, Address = 300, Channel = 1 };
            byte[] a = first.ToBytes();
            byte[] b = second.ToBytes();
            Assert.Equal(12, a.Length);
            // Fields and CRC little-endian (BaseParseUtility), CRC over the 10 field bytes.
            Assert.Equal(new byte[] { 7, 0, 0, 0, 3, 0, 0, 0, 17, 2 }, a.Take(10).ToArray());
            Assert.Equal(BitConverter.GetBytes(CheckCodeAlgorithmHelper.CRC16AC(a.Take(10).ToArray())), a.Skip(10).ToArray());

            byte[] both = a.Concat(b).ToArray();
            int offset = 0;
            var r1 = new ConverterChildDeviceInfo();
            r1.FromBytes(both, ref offset);
            var r2 = new ConverterChildDeviceInfo();
            r2.FromBytes(both, ref offset);
            Assert.Equal(24, offset);
            Assert.Equal(new[] { 7, 3, 17, 2 }, new[] { r1.Id, r1.DeviceType, r1.Address, r1.Channel });
            // Address is one byte on the wire: 300 comes back as 44.
            Assert.Equal(new[] { 8, 4, 44, 1 }, new[] { r2.Id, r2.DeviceType, r2.Address, r2.Channel });
        }

        [Fact]
        public void DeviceTypeRecords_Are40BytesWithAGbkName()
        {
            var rec = new List<byte>();
            rec.AddRange(BitConverter.GetBytes(5));
            var name = new byte[32];
            Encoding.GetEncoding("GBK").GetBytes("电表A").CopyTo(name, 0);
            rec.AddRange(name);
            rec.AddRange(BitConverter.GetBytes((short)12));
            rec.AddRange(new byte[2]);

            int offset = 0;
            var info = new ConverterDeviceTypeInfo();
            info.FromBytes(rec.ToArray(), ref offset);
            Assert.Equal(40, offset);
            Assert.Equal(5, info.Index);
            Assert.Equal("电表A", info.Name);
            Assert.Equal(12, info.RegisterCount);
        }
    }
}
