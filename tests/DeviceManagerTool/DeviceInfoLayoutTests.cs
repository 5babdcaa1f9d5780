using System;
using System.Collections.Generic;
using System.Linq;
using WelneTro.DeviceManagerTool;
using Xunit;

namespace Tests.DeviceManagerTool
{
    /// <summary>
    /// IO-module setting blocks: DeviceSettingDialog.Init picks the parts by the block's length,
    /// SetBytes splits the block over them, the pages edit the parts and Finished writes
    /// GetBytes back. The parts below are built in the same order Init builds them.
    /// </summary>
    public class DeviceInfoLayoutTests
    {
        const string Mac = "00:11:22:33:44:55";

        static DeviceInfo Compose(int length)
        {
            var info = new DeviceInfo();
            var list = info.DeviceInfoList;
            switch (length)
            {
                case 704: list.Add(new _704DeviceInfo()); list.Add(new _704SubDeviceInfos()); break;
                case 768: list.Add(new _704DeviceInfo()); list.Add(new _768SubDeviceInfo()); break;
                case 252: list.Add(new _704DeviceInfo()); list.Add(new _252SubDeviceInfo()); break;
                case 256: list.Add(new _704DeviceInfo()); list.Add(new _256SubDeviceInfo()); break;
                case 452: list.Add(new _704DeviceInfo()); list.Add(new _452SubDeviceInfo()); break;
                case 476: list.Add(new _704DeviceInfo()); list.Add(new _452SubDeviceInfo()); list.Add(new _4GIODeviceInfo()); break;
                case 472: list.Add(new _704DeviceInfo()); list.Add(new _452SubDeviceInfo()); list.Add(new RegisterDeviceInfo()); break;
                case 524: list.Add(new _704DeviceInfo()); list.Add(new _452SubDeviceInfo()); list.Add(new KeepliveDeviceInfo()); break;
                case 548: list.Add(new _704DeviceInfo()); list.Add(new _452SubDeviceInfo()); list.Add(new KeepliveDeviceInfo2()); break;
                case 468: list.Add(new _704DeviceInfo()); list.Add(new _468SubDeviceInfo()); break;
                case 1404:
                    list.Add(new _704DeviceInfo());
                    for (int i = 0; i < 10; i++) list.Add(new _252SubDeviceInfo());
                    break;
                case 680: list.Add(new _680DeviceInfo()); list.Add(new _680SubDeviceInfos()); break;
                case 764: list.Add(new _680DeviceInfo()); list.Add(new _680SubDeviceInfos()); list.Add(new _764DeviceInfo()); break;
                case 264: list.Add(new _704DeviceInfo()); list.Add(new _264SubDeviceInfo()); break;
                case 140: list.Add(new _704DeviceInfo()); list.Add(new _140SubDeviceInfo()); break;
                case 127: list.Add(new _704DeviceInfo()); list.Add(new _127SubDeviceInfo()); break;
                case 864: list.Add(new _704DeviceInfo()); list.Add(new _864SubDeviceInfo()); list.Add(new KeepliveDeviceInfo()); break;
                case 192: list.Add(new _192DeviceInfo(Mac)); list.Add(new _224SubDeviceInfo()); break;
                case 208: list.Add(new _224DeviceInfo(Mac)); list.Add(new _224SubDeviceInfo()); break;
                case 836: list.Add(new _704DeviceInfo()); list.Add(new _704SubDeviceInfos()); list.Add(new _256SubDeviceInfo()); break;
                case 840: list.Add(new _704DeviceInfo()); list.Add(new _704SubDeviceInfos()); list.Add(new _256SubDeviceInfo()); list.Add(new _840DeviceExtInfo()); break;
                default: throw new ArgumentOutOfRangeException(nameof(length));
            }
            return info;
        }

        public static IEnumerable<object[]> Lengths()
        {
            // 528 (_528SubDeviceInfo) and 660/684 (_660SubDeviceInfo, held in its setting page's
            // file) are out of the build until Tool.Framework and LanraBex.Windows compile.
            foreach (var l in new[] { 704, 768, 252, 256, 452, 476, 472, 524, 548, 468, 1404, 680, 764, 264, 140, 127, 864, 192, 208, 836, 840 })
                yield return new object[] { l };
        }

        /// <summary>
        /// Each part's Lenth moves the read offset, so the parts' lengths must add up to the
        /// block length Init chose them for, and GetBytes must write exactly that many bytes.
        /// </summary>
        [Theory]
        [MemberData(nameof(Lengths))]
        public void BlockChosenByLength_ReadsAndWritesTheWholeBlock(int length)
        {
            // A block as a device with blank settings sends it.
            var first = Compose(length);
            Assert.Equal(length, first.DeviceInfoList.Sum(p => p.Lenth));
            first.SetBytes(new byte[length]);
            foreach (var part in first.DeviceInfoList)
            {
                Assert.Equal(part.Lenth, part.GetBytes().Length);
            }

            byte[] block = first.GetBytes();
            Assert.Equal(length, block.Length);

            var second = Compose(length);
            second.SetBytes(block);
            Assert.Equal(block, second.GetBytes());
        }

        /// <summary>
        /// The device part of a 452 block is edited (as the device page and the factory restore
        /// do) and the block rebuilt; a device reading it back gets the edited values, and the
        /// serial part after it is untouched.
        /// </summary>
        [Fact]
        public void EditedDevicePart_SurvivesRebuildAndReread()
        {
            var info = Compose(452);
            var dev = (_704DeviceInfo)info.DeviceInfoList[0];
            var sub = (_452SubDeviceInfo)info.DeviceInfoList[1];
            info.SetBytes(new byte[452]);
            sub.ComBaudRate = 115200;
            byte[] subBytes = sub.GetBytes();

            dev.IP = "10.1.1.10";
            dev.Mask = "255.0.0.0";
            dev.Gate = "10.1.1.1";
            dev.DNS = "8.8.8.8";
            dev.Port = 502;
            dev.DeviceID = 7;
            dev.DeviceName = "IO-1";
            dev.Server = "192.168.1.20";
            dev.ServerPort = 8000;
            dev.AutoIP = true;
            dev.AutoUpload = true;
            byte[] edited = info.GetBytes();
            Assert.Equal(452, edited.Length);

            var reread = Compose(452);
            reread.SetBytes(edited);
            var dev2 = (_704DeviceInfo)reread.DeviceInfoList[0];
            Assert.Equal("10.1.1.10", dev2.IP);
            Assert.Equal("255.0.0.0", dev2.Mask);
            Assert.Equal("10.1.1.1", dev2.Gate);
            Assert.Equal("8.8.8.8", dev2.DNS);
            Assert.Equal(502u, dev2.Port);
            Assert.Equal(7u, dev2.DeviceID);
            Assert.Equal("IO-1", dev2.DeviceName);
            Assert.Equal("192.168.1.20", dev2.Server);
            Assert.Equal(8000u, dev2.ServerPort);
            Assert.True(dev2.AutoIP);
            Assert.True(dev2.AutoUpload);
            Assert.Equal(subBytes, reread.DeviceInfoList[1].GetBytes());
        }

        /// <summary>
        /// A block shorter than the parts need leaves the parts as they were (each part checks
        /// its own length before reading).
        /// </summary>
        [Fact]
        public void ShortBlock_LeavesPartsUnchanged()
        {
            var info = Compose(252);
            info.SetBytes(new byte[252]);
            var dev = (_704DeviceInfo)info.DeviceInfoList[0];
            dev.DeviceName = "keep";
            byte[] before = info.GetBytes();

            info.SetBytes(new byte[100]);
            Assert.Equal(before, info.GetBytes());
        }

        /// <summary>
        /// Registration and keep-alive packets: HEX text is stored as bytes and shown again as
        /// "01 AB", ASCII as text; the stored length is the count copied into the 40-byte slot.
        /// </summary>
        [Fact]
        public void KeepAlivePackets_HexAndAscii_RoundTrip()
        {
            var k2 = new KeepliveDeviceInfo2
            {
                RegisterPackType = 0,
                RegisterData = "01 AB FF",
                KeepliveSwitch = 1,
                KeepPackType = 1,
                KeepliveTime = 30,
                KeeplivePack = "PING"
            };
            byte[] b2 = k2.GetBytes();
            Assert.Equal(96, b2.Length);
            Assert.Equal(3, BitConverter.ToUInt16(b2, 2));          // register length
            Assert.Equal(new byte[] { 0x01, 0xAB, 0xFF }, b2.Skip(4).Take(3).ToArray());
            Assert.Equal(4u, BitConverter.ToUInt32(b2, 52));         // keep-alive length

            var r2 = new KeepliveDeviceInfo2();
            r2.SetBytes(b2, 0);
            Assert.Equal("01 AB FF", r2.RegisterData);
            Assert.Equal("PING", r2.KeeplivePack);
            Assert.Equal(30u, r2.KeepliveTime);
            Assert.Equal(1, r2.KeepliveSwitch);

            var k = new KeepliveDeviceInfo { RegisterData = "REG1", KeepliveSwitch = 1, KeepPackType = 0, KeepliveTime = 60, KeeplivePack = "AA 55" };
            byte[] b = k.GetBytes();
            Assert.Equal(72, b.Length);
            var r = new KeepliveDeviceInfo();
            r.SetBytes(b, 0);
            Assert.Equal("REG1", r.RegisterData);
            Assert.Equal("AA 55", r.KeeplivePack);
            Assert.Equal(60u, r.KeepliveTime);
            Assert.Equal(2u, r.KeepPackLen);
        }

        [Fact]
        public void KeepAlivePackets_OddHexDigits_StillGiveTheFullBlock()
        {
            var k2 = new KeepliveDeviceInfo2 { RegisterPackType = 0, RegisterData = "01 A", KeepPackType = 0, KeeplivePack = "AB C" };
            byte[] b2 = k2.GetBytes();
            Assert.Equal(96, b2.Length);
            Assert.Equal(0, BitConverter.ToUInt16(b2, 2));
            Assert.Equal(0u, BitConverter.ToUInt32(b2, 52));
        }
    }
}
