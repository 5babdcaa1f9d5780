using System;
using System.Linq;
using System.Text;
using Tool.Framework;
using Xunit;

namespace Tests.Tools
{
    public class OutputTests
    {
        [Fact]
        public void HexText_ParsesWithSeparatorsAndFormatsBack()
        {
            Assert.Equal(new byte[] { 0x01, 0x0A, 0xFF, 0x7B }, Output.HexStringToBytes("01 0a\r\nFF-7b"));
            // Unseparated pairs, and a lone digit between separators is one byte.
            Assert.Equal(new byte[] { 0xAB, 0xCD, 0x01, 0x2A }, Output.HexStringToBytes("ABCD 1 2a"));
            Assert.Empty(Output.HexStringToBytes("  "));

            Assert.Equal("01 0A FF", Output.ToHexString(new byte[] { 0x01, 0x0A, 0xFF }));
            Assert.Equal("010AFF", Output.ToHexString(new byte[] { 0x01, 0x0A, 0xFF }, ""));
        }

        [Fact]
        public void HexText_WithANonHexCharacterThrows()
        {
            // The float tool shows 0 for such text by catching this.
            Assert.Throws<FormatException>(() => Output.HexStringToBytes("3F G0"));
        }

        [Fact]
        public void FloatTool_HexTextOfASingleReadsBackTheSameValue()
        {
            // FloatNumConvertToolControl: big-endian hex text of the float and back.
            string hex = Output.ToHexString(Enumerable.Reverse(BitConverter.GetBytes(1.5f)).ToArray(), "");
            Assert.Equal("3FC00000", hex);
            Assert.Equal(1.5f, BitConverter.ToSingle(Enumerable.Reverse(Output.HexStringToBytes(hex)).ToArray(), 0));
        }

        [Fact]
        public void AsciiText_RoundTrips()
        {
            byte[] data = Output.ASCIIStringToBytes("AT+OK\r\n");
            Assert.Equal(Encoding.ASCII.GetBytes("AT+OK\r\n"), data);
            Assert.Equal("AT+OK\r\n", Output.ToASCIIString(data));
        }

        [Fact]
        public void Crc16_IsModbusCrcAppendedLowByteFirst()
        {
            Assert.Equal(0x4B37, Output.CRC16(Encoding.ASCII.GetBytes("123456789")));
            // Read holding register 0 of slave 1: the frame's check bytes are 84 0A.
            byte[] frame = Output.HexStringToBytes("01 03 00 00 00 01");
            Assert.Equal(new byte[] { 0x84, 0x0A }, BitConverter.GetBytes(Output.CRC16(frame)));
        }

        [Fact]
        public void Crc32_IsTheIeeeCrc()
        {
            Assert.Equal(0xCBF43926u, Output.CRC32(Encoding.ASCII.GetBytes("123456789")));
            Assert.Equal(0u, Output.CRC32(new byte[0]));
        }
    }
}
