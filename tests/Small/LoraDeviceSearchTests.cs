using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using WelneTro.LoraDeviceManager;
using WelneTro.LoraDeviceManager.Model;
using Xunit;

namespace Tests.Small
{
    /// <summary>
    /// 038's serial search. Mono's SerialPort cannot open a pseudo-terminal (setting RTS fails on a
    /// pty) and socat is absent, so the Modbus RTU framing is checked through DeviceClient's frame
    /// functions, and the scan loop through DeviceHelper.OnSearchDevice with a DeviceClient whose
    /// ReadRegister answers per address (SearchDevice itself ends on the WPF dispatcher).
    /// </summary>
    public class LoraDeviceSearchTests
    {
        private static readonly MethodInfo s_MakeRequest = typeof(DeviceClient).GetMethod("MakeReadRequest", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly MethodInfo s_ParseReply = typeof(DeviceClient).GetMethod("ParseReadReply", BindingFlags.NonPublic | BindingFlags.Static);

        [Fact]
        public void Read_request_and_reply_follow_Modbus_RTU_with_its_CRC()
        {
            byte[] request = (byte[])s_MakeRequest.Invoke(null, new object[] { 1, 3, 40964, 1 });
            // 03 = read holding registers, register 0xA004, one register, CRC low byte first.
            Assert.Equal("0103A0040001E7CB", BitConverter.ToString(request).Replace("-", ""));

            // Slave 1 answers two registers (0x0006, 0x0005).
            byte[] reply = { 0x01, 0x03, 0x04, 0x00, 0x06, 0x00, 0x05, 0xDA, 0x31 };
            Assert.Equal(new byte[] { 0x00, 0x06, 0x00, 0x05 }, Parse(reply, 1, 3));

            byte[] badCrc = (byte[])reply.Clone();
            badCrc[8] ^= 0x01;
            Assert.Null(Parse(badCrc, 1, 3));
            Assert.Null(Parse(reply, 2, 3));                                   // another slave's reply
            Assert.Null(Parse(new byte[] { 0x01, 0x83, 0x02, 0xC0, 0xF1 }, 1, 3)); // exception reply
        }

        [Fact]
        public void Scan_stops_at_the_first_address_without_a_valid_reply_and_gives_the_devices_found()
        {
            // 1 and 2 answer, 3 stays silent, 4 would answer but must never be asked.
            var client = new AnsweringClient(addr => addr == 3 ? null : new byte[] { 0x01, (byte)addr });
            var (result, found) = Scan(client, 1, 5);

            // The main window lists the found devices only on true.
            Assert.True(result);
            Assert.Equal(new[] { 1, 2 }, found.Select(d => d.Address));
            // The register's bytes arrive high byte first.
            Assert.Equal(new[] { 0x0101, 0x0102 }, found.Select(d => d.DeviceType));
            Assert.All(found, d => Assert.Equal(0xFE00, d.ModelId));
            Assert.Equal(new[] { 1, 2, 3 }, client.Asked);
            Assert.All(client.Requests, r => Assert.Equal((3, 40964, 1), r));

            // A one-byte answer is too short for the 16-bit device type and also ends the scan.
            var shortReply = new AnsweringClient(addr => addr == 8 ? new byte[] { 0x01 } : new byte[] { 0x00, 0x02 });
            var (shortResult, shortFound) = Scan(shortReply, 7, 9);
            Assert.True(shortResult);
            Assert.Equal(new[] { 7 }, shortFound.Select(d => d.Address));
        }

        [Fact]
        public void Scan_is_true_when_every_address_answers_or_the_range_is_empty()
        {
            var (all, list) = Scan(new AnsweringClient(addr => new byte[] { 0x00, 0x02 }), 5, 6);
            Assert.True(all);
            Assert.Equal(new[] { 5, 6 }, list.Select(d => d.Address));

            var none = new AnsweringClient(addr => new byte[] { 0x00, 0x02 });
            var (empty, emptyList) = Scan(none, 6, 5);
            Assert.True(empty);
            Assert.Empty(emptyList);
            Assert.Empty(none.Asked);
        }

        private static byte[] Parse(byte[] frame, int address, int funCode)
        {
            return (byte[])s_ParseReply.Invoke(null, new object[] { frame, address, funCode });
        }

        private static (bool, List<LoraDeviceInfo>) Scan(DeviceClient client, int start, int end)
        {
            var list = new List<LoraDeviceInfo>();
            bool? result = null;
            var done = new ManualResetEventSlim();
            MethodInfo scan = typeof(DeviceHelper).GetMethod("OnSearchDevice", BindingFlags.NonPublic | BindingFlags.Instance);
            scan.Invoke(DeviceHelper.Instance, new object[] { client, start, end, list, new Action<bool>(r => { result = r; done.Set(); }) });
            Assert.True(done.Wait(5000), "scan did not finish");
            return (result.Value, list);
        }

        /// <summary>Answers on a pool thread, as the serial client does; null = no valid reply.</summary>
        private sealed class AnsweringClient : DeviceClient
        {
            private readonly Func<int, byte[]> m_Answer;
            public readonly List<int> Asked = new List<int>();
            public readonly List<(int, int, int)> Requests = new List<(int, int, int)>();

            public AnsweringClient(Func<int, byte[]> answer)
            {
                m_Answer = answer;
            }

            public override void ReadRegister(int address, int funCode, int register, int count, Action<bool, byte[]> callback)
            {
                lock (Asked)
                {
                    Asked.Add(address);
                    Requests.Add((funCode, register, count));
                }
                Task.Run(() =>
                {
                    byte[] data = m_Answer(address);
                    callback(data != null, data);
                });
            }
        }
    }
}
