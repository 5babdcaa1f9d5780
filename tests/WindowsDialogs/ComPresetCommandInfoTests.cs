using System.Collections.Generic;
using System.Linq;
using LanraBex.Windows.Dialog;
using Xunit;

namespace Tests.WindowsDialogs
{
    public class ComPresetCommandInfoTests
    {
        [Fact]
        public void ToBytes_Packs1336Bytes_AndFromBytesReadsThePresetsBack()
        {
            ComPresetCommandInfo info = new ComPresetCommandInfo();
            info.Com = 2;
            info.TimeOut = 3000;
            string longCmd = string.Join(" ", Enumerable.Range(0, 41).Select(i => i.ToString("X2")));
            info.CommandList = new List<string> { "01 03 00 00 00 0A", "0G", longCmd };

            byte[] data = info.ToBytes();

            Assert.Equal(1336, data.Length);
            // header: Com, count, 0, TimeOut, big-endian
            Assert.Equal(new byte[] { 0, 0, 0, 2, 0, 0, 0, 3, 0, 0, 0, 0, 0, 0, 0x0B, 0xB8 }, data.Take(16).ToArray());
            // first slot: length 6 then the command bytes padded to 40
            Assert.Equal(new byte[] { 0, 0, 0, 6, 1, 3, 0, 0, 0, 0x0A, 0 }, data.Skip(16).Take(11).ToArray());
            // slots past the list are zero
            Assert.True(data.Skip(16 + 3 * 44).All(b => b == 0));

            ComPresetCommandInfo read = new ComPresetCommandInfo();
            read.FromBytes(data);
            Assert.Equal(2, read.Com);
            Assert.Equal(3000u, read.TimeOut);
            // an unparsable command comes back empty, one over 40 bytes is cut to 40
            Assert.Equal(new List<string> { "01 03 00 00 00 0A", "", longCmd.Substring(0, 40 * 3 - 1) }, read.CommandList);
        }

        [Fact]
        public void StringCommand_HexPairsWithSpaces_OddOrBadDigitsGiveNull()
        {
            Assert.Equal(new byte[] { 0x0A, 0x1B, 0xFF }, ComPresetCommandInfo.StringCommandToBytes("0A 1B ff"));
            Assert.Null(ComPresetCommandInfo.StringCommandToBytes("0A 1"));
            Assert.Null(ComPresetCommandInfo.StringCommandToBytes("XY"));
            Assert.Null(ComPresetCommandInfo.StringCommandToBytes(null));
            Assert.Equal("0A 1B", ComPresetCommandInfo.BytesToStringCommand(new byte[] { 0x0A, 0x1B, 0x2C }, 2));
            Assert.Equal("", ComPresetCommandInfo.BytesToStringCommand(new byte[] { 0x0A }, 2));
        }
    }
}
