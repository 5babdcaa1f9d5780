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
    }
}
