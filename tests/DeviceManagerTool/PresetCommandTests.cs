using System;
using System.Collections.Generic;
using System.Linq;
using WelneTro.DeviceManagerTool.Dialog;
using Xunit;

namespace Tests.DeviceManagerTool
{
    /// <summary>
    /// Preset commands of a serial-server port (PresetCommandDialog/V2 read each port with 0xFF41
    /// and write it with 0xFF03): a 16-byte header, then 30 command slots.
    /// </summary>
    public class PresetCommandTests
    {
        [Fact]
        public void HexCommands_WriteThirtySlots_AndReadBack()
        {
            var info = new ComPresetCommandInfo { Com = 2, TimeOut = 500 };
            info.CommandList.Add("01 03 00 00 00 0A");
            info.CommandList.Add("");
            info.CommandList.Add(string.Concat(Enumerable.Repeat("AB ", 45)).Trim());   // 45 bytes, cut to 40

            byte[] data = info.ToBytes();
            Assert.Equal(16 + 30 * 44, data.Length);
            Assert.Equal(2, BitConverter.ToInt32(data, 0));
            Assert.Equal(3, BitConverter.ToInt32(data, 4));
            Assert.Equal(500u, BitConverter.ToUInt32(data, 12));
            Assert.Equal(6, BitConverter.ToInt32(data, 16));
            Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A }, data.Skip(20).Take(6).ToArray());

            var read = new ComPresetCommandInfo();
            read.FromBytes(data);
            Assert.Equal(2, read.Com);
            Assert.Equal(500u, read.TimeOut);
            Assert.Equal(3, read.CommandList.Count);
            Assert.Equal("01 03 00 00 00 0A", read.CommandList[0]);
            Assert.Equal("", read.CommandList[1]);
            Assert.Equal(string.Concat(Enumerable.Repeat("AB ", 40)).Trim(), read.CommandList[2]);
        }

        [Fact]
        public void V2Commands_KeepTheirType_HexOrText()
        {
            var info = new ComPresetCommandInfoV2 { Com = 1, TimeOut = 1000 };
            info.CommandList.Add(new PresetCommandInfoV2 { CommandType = 0, Command = "AA 55" });
            info.CommandList.Add(new PresetCommandInfoV2 { CommandType = 1, Command = "AT+RST" });

            byte[] data = info.ToBytes();
            Assert.Equal(16 + 30 * 46, data.Length);

            var read = new ComPresetCommandInfoV2();
            read.FromBytes(data);
            Assert.Equal(2, read.CommandList.Count);
            Assert.Equal(0, read.CommandList[0].CommandType);
            Assert.Equal("AA 55", read.CommandList[0].Command);
            Assert.Equal(1, read.CommandList[1].CommandType);
            Assert.Equal("AT+RST", read.CommandList[1].Command);

            Assert.Null(ComPresetCommandInfoV2.StringCommandToBytes("A", 0));
            Assert.Null(ComPresetCommandInfo.StringCommandToBytes("0G"));
        }

        [Fact]
        public void UnconvertibleCommand_KeepsLaterSlotsInPlace()
        {
            var info = new ComPresetCommandInfo { Com = 0 };
            info.CommandList.Add("ABC");            // odd digit count
            info.CommandList.Add("01 02");
            byte[] data = info.ToBytes();
            Assert.Equal(16 + 30 * 44, data.Length);
            Assert.Equal(0, BitConverter.ToInt32(data, 16));
            Assert.Equal(2, BitConverter.ToInt32(data, 16 + 44));
            Assert.Equal(new byte[] { 0x01, 0x02 }, data.Skip(16 + 44 + 4).Take(2).ToArray());

            var info2 = new ComPresetCommandInfoV2 { Com = 0 };
            info2.CommandList.Add(new PresetCommandInfoV2 { CommandType = 0, Command = null });   // slot read empty
            info2.CommandList.Add(new PresetCommandInfoV2 { CommandType = 0, Command = "0A 0B" });
            byte[] data2 = info2.ToBytes();
            Assert.Equal(16 + 30 * 46, data2.Length);
            Assert.Equal(0, BitConverter.ToInt32(data2, 16 + 2));
            Assert.Equal(2, BitConverter.ToInt32(data2, 16 + 46 + 2));
            Assert.Equal(new byte[] { 0x0A, 0x0B }, data2.Skip(16 + 46 + 6).Take(2).ToArray());
        }
    }
}
