using System.Collections.Generic;
using System.Linq;
using LanraBex.Windows.Dialog;
using Xunit;

namespace Tests.WindowsDialogs
{
    public class ComPresetCommandInfoV2Tests
    {
        [Fact]
        public void ToBytes_Writes30TypedSlotsOf46Bytes_AndFromBytesReadsThemBack()
        {
            ComPresetCommandInfoV2 info = new ComPresetCommandInfoV2();
            info.Com = 1;
            info.TimeOut = 500;
            info.CommandList = new List<PresetCommandInfoV2>
            {
                new PresetCommandInfoV2 { CommandType = 0, Command = "01 03 00 00" },
                new PresetCommandInfoV2 { CommandType = 1, Command = "AT+OK" },
            };

            byte[] data = info.ToBytes();

            Assert.Equal(16 + 30 * 46, data.Length);
            // little-endian header: Com 1, count 2, 0, TimeOut 500
            Assert.Equal(new byte[] { 1, 0, 0, 0, 2, 0, 0, 0, 0, 0, 0, 0, 0xF4, 1, 0, 0 }, data.Take(16).ToArray());
            // first slot: type 0 (2 bytes), length 4, then the command bytes
            Assert.Equal(new byte[] { 0, 0, 4, 0, 0, 0, 1, 3, 0, 0 }, data.Skip(16).Take(10).ToArray());
            Assert.True(data.Skip(16 + 2 * 46).All(b => b == 0));

            ComPresetCommandInfoV2 read = new ComPresetCommandInfoV2();
            read.FromBytes(data);
            Assert.Equal(1, read.Com);
            Assert.Equal(500u, read.TimeOut);
            Assert.Equal(new[] { "0|01 03 00 00", "1|AT+OK" }, read.CommandList.Select(c => c.CommandType + "|" + c.Command));
        }

        [Fact]
        public void StringCommand_BadHexGivesNull_SoTheSlotIsWrittenEmpty()
        {
            Assert.Null(ComPresetCommandInfoV2.StringCommandToBytes("0G", 0));
            ComPresetCommandInfoV2 info = new ComPresetCommandInfoV2();
            info.CommandList = new List<PresetCommandInfoV2> { new PresetCommandInfoV2 { CommandType = 0, Command = "0G" } };
            Assert.True(info.ToBytes().Skip(16).All(b => b == 0));
        }
    }
}
