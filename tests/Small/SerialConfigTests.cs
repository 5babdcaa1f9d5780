using System;
using System.IO;
using System.IO.Ports;
using SerialAssistant;
using Xunit;

namespace Tests.Small
{
    /// <summary>035 DConfig: SerialConfig.xml beside the executable.</summary>
    public class SerialConfigTests : IDisposable
    {
        private readonly string m_Path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SerialConfig.xml");

        public SerialConfigTests()
        {
            File.Delete(m_Path);
        }

        public void Dispose()
        {
            File.Delete(m_Path);
        }

        [Fact]
        public void Settings_written_are_read_back_by_the_next_instance()
        {
            var config = new DConfig();
            Assert.Equal("COM1", config.PortName);
            config.PortName = "/dev/ttyUSB0";
            config.BaudRate = 115200;
            config.DataBits = 7;
            config.Parity = Parity.Even;
            config.StopBits = StopBits.Two;
            config.IsAutoCRC = true;
            config.WriteConfig();

            var read = new DConfig();
            Assert.Equal("/dev/ttyUSB0", read.PortName);
            Assert.Equal(115200, read.BaudRate);
            Assert.Equal(7, read.DataBits);
            Assert.Equal(Parity.Even, read.Parity);
            Assert.Equal(StopBits.Two, read.StopBits);
            Assert.True(read.IsAutoCRC);
        }

        [Fact]
        public void An_unreadable_element_keeps_only_its_own_default()
        {
            File.WriteAllText(m_Path, "<Config><PortName>COM7</PortName><BaudRate>fast</BaudRate><Parity>1</Parity></Config>");

            var config = new DConfig();
            Assert.Equal("COM7", config.PortName);
            Assert.Equal(9600, config.BaudRate);
            Assert.Equal(Parity.Odd, config.Parity);
            Assert.Equal(8, config.DataBits);
        }
    }
}
