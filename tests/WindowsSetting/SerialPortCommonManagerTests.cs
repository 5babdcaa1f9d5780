using System.Collections.Generic;
using System.Linq;
using LanraBex.Windows.Common;
using Xunit;

namespace Tests.WindowsSetting
{
    public class SerialPortCommonManagerTests
    {
        [Fact]
        public void Lists_KeysAreTheValuesWrittenToTheDevice()
        {
            SerialPortCommonManager manager = SerialPortCommonManager.Single;

            Assert.Equal(new[] { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 }, manager.GetBaudrateList().Select(item => item.Key));
            Assert.Equal("9600", manager.GetBaudrateList().Single(item => item.Key == 9600).Value);
            // The code list maps codes to rates, -1 standing for all rates.
            List<KeyValuePair<int, string>> codes = manager.GetBaudrateCodeList();
            Assert.Equal(-1, codes[0].Key);
            Assert.Equal("9600", codes.Single(item => item.Key == 3).Value);
            Assert.Equal("115200", codes.Single(item => item.Key == 7).Value);
            Assert.Equal(new[] { "921600", "300" }, manager.GetBaudrateList(new List<int> { 921600, 300 }).Select(item => item.Value));
            Assert.Equal(new[] { 6, 7, 8 }, manager.GetDatabitList().Select(item => item.Key));
            Assert.Equal("Even", manager.GetParityList().Single(item => item.Key == 2).Value);
            Assert.Equal(new[] { 1, 2 }, manager.GetStopbitList().Select(item => item.Key));
            Assert.Equal(0, manager.GetFlowControlList().Single().Key);
            // Every call returns a new list.
            Assert.NotSame(manager.GetBaudrateList(), manager.GetBaudrateList());
        }
    }
}
