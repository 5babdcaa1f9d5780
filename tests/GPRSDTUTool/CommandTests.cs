using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using LanraBex.GPRSDTUService.DTUCommunication;
using LanraBex.GPRSDTUService.Processing;
using LanraBex.GPRSDTUService.WSCommunication;
using LanraBex.GPRSDTUTool.Controls;
using WelneTro;
using WelneTro.BaseService;
using Xunit;

namespace Tests.GPRSDTUTool
{
    [CollectionDefinition("GPRSDTUTool")]
    public class GprsDtuToolCollection : ICollectionFixture<ToolService>
    {
    }

    /// <summary>
    /// The GPRS DTU service's DTU and WS listeners (004), on ports of 48000-48099.
    /// </summary>
    public class ToolService : IDisposable
    {
        public const string IP = "127.0.0.1";
        public int DtuPort { get; private set; }
        public int WsPort { get { return DtuPort + 1; } }

        private readonly DTUProtocolHandler m_dtu = new DTUProtocolHandler();
        private readonly WSProtocolHandler m_ws = new WSProtocolHandler();

        public ToolService()
        {
            var deviceManager = DTUDeviceManager.Single;
            var messageManager = DTUMessageManager.Single;
            for (DtuPort = 48000; DtuPort < 48100; DtuPort += 2)
            {
                if (m_dtu.ClientManager.StartListen(IP, DtuPort))
                {
                    if (m_ws.ClientManager.StartListen(IP, WsPort))
                    {
                        break;
                    }
                    m_dtu.ClientManager.StopListen();
                }
            }
            Assert.True(DtuPort < 48100);
        }

        public void Dispose()
        {
            m_dtu.ClientManager.StopListen();
            m_ws.ClientManager.StopListen();
        }
    }

    [Collection("GPRSDTUTool")]
    public class CommandTests
    {
        private readonly ToolService m_service;

        public CommandTests(ToolService service)
        {
            m_service = service;
        }

        /// <summary>
        /// The status query of the first selected device goes, as SearchDTUDeviceControl runs it, over the
        /// service in the settings to that device. The reply is shown through Application.Current's
        /// dispatcher (WPF), so the test stops at the device.
        /// </summary>
        [Fact]
        public void QueryStatus_ReachesTheFirstSelectedDevice_ThroughTheService()
        {
            const ulong serial = 0x2008151433480001;
            using (new SettingFileScope())
            using (TcpClient dtu = new TcpClient(ToolService.IP, m_service.DtuPort))
            {
                NetworkStream stream = dtu.GetStream();
                Write(stream, Bag(0xFF03, serial, new GPRSDTUDeviceInfo { DeviceSerialNumber = serial, DeviceName = "DTU", IMEI = "", ICCID = "", IMSI = "" }));
                Assert.NotNull(ReadBag(dtu, 0xFF04));
                Assert.True(SettingHelper.Single.Save(new SettingInfo { ServerIP = ToolService.IP, ServerPort = m_service.WsPort, UpgradeServerIP = ToolService.IP, UpgradePort = 30352 }));

                List<GPRSDTUDeviceInfo> selected = new List<GPRSDTUDeviceInfo>
                {
                    new GPRSDTUDeviceInfo { DeviceSerialNumber = serial },
                    new GPRSDTUDeviceInfo { DeviceSerialNumber = serial + 1 },
                };
                SettingInfo setting = SettingHelper.Single.GetSettingInfo();
                WSProtocolHandler handler = new WSProtocolHandler();
                bool connected = false;
                handler.ServerManager.ConnectTo(setting.ServerIP, setting.ServerPort, tempHandler =>
                {
                    connected = tempHandler != null;
                    new QueryStatusCommand().Execute(selected, tempHandler, () => handler.ServerManager.CloseMainConnection());
                });
                try
                {
                    DTUMessageBag query = ReadBag(dtu, 0xFF09);
                    Assert.True(connected);
                    Assert.NotNull(query);
                    Assert.Equal(serial, query.MessageBagHead.DeviceNumber);
                    Assert.Empty(query.MessageData);
                    Write(stream, Bag(0xFF0A, serial, 1, 2, 3, 4, "CMNET", 12.5f, 0.25f, new DateTime(2026, 12, 13, 19, 0, 0)));
                    Thread.Sleep(200);
                }
                finally
                {
                    handler.ServerManager.CloseMainConnection();
                }
            }
        }

        /// <summary>A buffer holding two frames, as a serial read can, parses the first frame's body alone.</summary>
        [Fact]
        public void ParseFromBytes_TwoFramesInTheBuffer_TakesOnlyTheFirstBody()
        {
            byte[] first = Bag(0xFF10, 1, 0x1991, new byte[] { 1, 2, 3 }).ToBytes();
            byte[] second = Bag(0xFF10, 1, 0x1992, new byte[] { 4, 5 }).ToBytes();
            byte[] buffer = new byte[first.Length + second.Length];
            first.CopyTo(buffer, 0);
            second.CopyTo(buffer, first.Length);

            DTUMessageBag bag = DTUMessageBag.ParseFromBytes(buffer);
            Assert.Equal(0x1991, bag.MessageData[0]);
            Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])bag.MessageData[1]);
        }

        private static DTUMessageBag Bag(int msgID, ulong serial, params object[] data)
        {
            DTUMessageBag bag = new DTUMessageBag(msgID);
            bag.MessageBagHead.DeviceNumber = serial;
            bag.MessageData.AddRange(data);
            return bag;
        }

        private static void Write(NetworkStream stream, DTUMessageBag bag)
        {
            byte[] bytes = bag.ToBytes();
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>The next frame with this ID (others, like the time set, skipped); null after 10 s.</summary>
        private static DTUMessageBag ReadBag(TcpClient client, int msgID)
        {
            DateTime deadline = DateTime.Now.AddSeconds(10);
            while (true)
            {
                byte[] head = Read(client, 16, deadline);
                byte[] rest = head == null ? null : Read(client, BitConverter.ToUInt16(head, 14) + 2, deadline);
                if (rest == null)
                {
                    return null;
                }
                byte[] frame = new byte[head.Length + rest.Length];
                head.CopyTo(frame, 0);
                rest.CopyTo(frame, head.Length);
                DTUMessageBag bag = DTUMessageBag.ParseFromBytes(frame);
                if (bag != null && bag.MessageBagHead.MsgID == msgID)
                {
                    return bag;
                }
            }
        }

        private static byte[] Read(TcpClient client, int count, DateTime deadline)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            try
            {
                while (read < count)
                {
                    int left = (int)(deadline - DateTime.Now).TotalMilliseconds;
                    if (left <= 0)
                    {
                        return null;
                    }
                    client.ReceiveTimeout = left;
                    int n = client.GetStream().Read(buffer, read, count - read);
                    if (n == 0)
                    {
                        return null;
                    }
                    read += n;
                }
            }
            catch (IOException)
            {
                return null;
            }
            return buffer;
        }
    }
}
