using WelneTro.DeviceManagerTool;
using Xunit;

namespace Tests.DeviceManagerTool
{
    /// <summary>
    /// Writing one bit of a register point (SetDevicePoint with Bit > 0): the register bytes are
    /// read, BaseDeviceCommunication.SetBit sets or clears the bit, and the bytes are written back.
    /// Register data comes high byte first; without conversion the bit index counts within the
    /// little-endian value, so bytes swap inside each 16-bit register.
    /// </summary>
    public class BitPointTests
    {
        class Communication : BaseDeviceCommunication
        {
            public byte[] Set(DataConversionType type, byte[] data, int bit, bool value)
            {
                return SetBit(type, data, bit, value);
            }
        }

        [Fact]
        public void NoConversion_BitIndexCountsInsideEachRegister()
        {
            var c = new Communication();
            Assert.Equal(new byte[] { 0x00, 0x01, 0, 0 }, c.Set(DataConversionType.NoConver, new byte[4], 0, true));
            Assert.Equal(new byte[] { 0x02, 0x00, 0, 0 }, c.Set(DataConversionType.NoConver, new byte[4], 9, true));
            Assert.Equal(new byte[] { 0, 0, 0x80, 0x00 }, c.Set(DataConversionType.NoConver, new byte[4], 31, true));
        }

        [Fact]
        public void OtherConversions_CountFromTheLastByte_AndClearLeavesOtherBits()
        {
            var c = new Communication();
            Assert.Equal(new byte[] { 0, 0, 0, 0x01 }, c.Set(DataConversionType.HighLow, new byte[4], 0, true));
            Assert.Equal(new byte[] { 0, 0, 0x02, 0 }, c.Set(DataConversionType.LowHigh, new byte[4], 9, true));
            Assert.Equal(new byte[] { 0xFF, 0xFE }, c.Set(DataConversionType.HighLow, new byte[] { 0xFF, 0xFF }, 0, false));
            // A bit past the data leaves it as it was.
            Assert.Equal(new byte[] { 0x12, 0x34 }, c.Set(DataConversionType.HighLow, new byte[] { 0x12, 0x34 }, 16, true));
        }

        [Fact]
        public void PointValues_WrittenBackAsRead()
        {
            // A value shown with ratio 0.1 goes back as the register value it came from.
            Assert.Equal(new byte[] { 23, 0 }, DeviceDataParse.ObjectToBytes("2.3", FieldType.UShort, false, 2, 0.1));
            Assert.Equal(new byte[] { 23, 0, 0, 0 }, DeviceDataParse.ObjectToBytes("2.3", FieldType.Int, false, 4, 0.1));
            // A four-byte baud rate keeps its four bytes.
            Assert.Equal(new byte[] { 0x00, 0xC2, 0x01, 0x00 }, DeviceDataParse.ObjectToBytes(115200u, FieldType.Baudrate, false, 4));
            // A reversed IP reads in the order it is written.
            int offset = 0;
            object ip = DeviceDataParse.BytesToObject(new byte[] { 10, 1, 168, 192 }, 4, ref offset, FieldType.IP, true);
            Assert.Equal("192.168.1.10", ip);
            Assert.Equal(4, offset);
            Assert.Equal(new byte[] { 10, 1, 168, 192 }, DeviceDataParse.ObjectToBytes(ip, FieldType.IP, true, 4));
            // A one-byte Bool reads as its flag.
            offset = 0;
            Assert.Equal(true, DeviceDataParse.BytesToObject(new byte[] { 1 }, 1, ref offset, FieldType.Bool, false));
        }
    }
}
