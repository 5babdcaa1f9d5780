using LanraBex.Windows.Helper;
using Xunit;

namespace Tests.Windows
{
    public class IP2IntConverterTests
    {
        [Fact]
        public void IPString_PacksFirstOctetHigh_AndRoundTrips()
        {
            int packed = IP2IntConverter.IPStringToInt32("192.168.1.10");
            Assert.Equal(unchecked((int)0xC0A8010A), packed);
            Assert.Equal("192.168.1.10", IP2IntConverter.Int32ToIPString(packed));
            Assert.Equal("255.255.255.0", IP2IntConverter.Int32ToIPString(IP2IntConverter.IPStringToInt32("255.255.255.0")));
        }

        [Fact]
        public void IPString_NotFourParts_GivesZero_AndBadOctetIsSkipped()
        {
            Assert.Equal(0, IP2IntConverter.IPStringToInt32(null));
            Assert.Equal(0, IP2IntConverter.IPStringToInt32("192.168.1"));
            Assert.Equal("10.0.0.5", IP2IntConverter.Int32ToIPString(IP2IntConverter.IPStringToInt32("10.x.0.5")));
        }

        [Fact]
        public void MachineCode_IsTwoLowercaseHexDigitsPerByte()
        {
            Assert.Equal("0aff007f", IP2IntConverter.MachineCodeToString(new byte[] { 0x0A, 0xFF, 0x00, 0x7F }));
        }
    }
}
