using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using LanraBex.GPRSDTUService.DTUCommunication;
using LanraBex.GPRSDTUService.Processing;
using LanraBex.GPRSDTUService.WSCommunication;
using WelneTro;
using WelneTro.BaseService;
using Xunit;

namespace Tests.GPRSDTU
{
    [CollectionDefinition("GPRSDTU")]
    public class GprsDtuCollection : ICollectionFixture<GprsDtuService>
    {
    }

    /// <summary>
    /// The service's listeners, started the way the 040 start does (DTU, WS, upgrade HTTP) on test ports.
    /// </summary>
    public class GprsDtuService : IDisposable
    {
        public const string IP = "127.0.0.1";
        // a block of ports in 44000-44099 that no other run of these tests holds: DTU, WS, upgrade HTTP, six virtual COM
        public static int DtuPort { get; private set; }
        public static int WsPort { get { return DtuPort + 1; } }
        public static int HttpPort { get { return DtuPort + 2; } }
        public static int VcomPort1 { get { return DtuPort + 3; } }
        public static int VcomPort2 { get { return DtuPort + 4; } }
        public static int VcomPort3 { get { return DtuPort + 5; } }
        public static int VcomPort4 { get { return DtuPort + 6; } }
        public static int VcomPort5 { get { return DtuPort + 7; } }
        public static int VcomPort6 { get { return DtuPort + 8; } }

        public DTUProtocolHandler Dtu { get; private set; }
        public WSProtocolHandler Ws { get; private set; }

        public GprsDtuService()
        {
            // xunit runs a shadow copy of System.Data.SQLite.dll without its native SQLite.Interop.dll beside it;
            // put it there, as it is beside the program
            string sqliteDirectory = Path.GetDirectoryName(typeof(System.Data.SQLite.SQLiteConnection).Assembly.Location);
            string interop = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SQLite.Interop.dll");
            if (File.Exists(interop) && !File.Exists(Path.Combine(sqliteDirectory, "SQLite.Interop.dll")))
            {
                File.Copy(interop, Path.Combine(sqliteDirectory, "SQLite.Interop.dll"));
            }

            var deviceManager = DTUDeviceManager.Single;
            var messageManager = DTUMessageManager.Single;
            var lanrabexManager = LANRABEXMessageManager.Single;

            Dtu = new DTUProtocolHandler();
            Ws = new WSProtocolHandler();
            for (DtuPort = 44000; DtuPort < 44100; DtuPort += 10)
            {
                if (PortsFree() && Dtu.ClientManager.StartListen(IP, DtuPort) && Ws.ClientManager.StartListen(IP, WsPort))
                {
                    break;
                }
            }
            Assert.True(DtuPort < 44100);
            DeviceUpgradeHelper.Single.Start(HttpPort);
        }

        private static bool PortsFree()
        {
            try
            {
                foreach (int port in new[] { DtuPort, WsPort, HttpPort, VcomPort1, VcomPort2, VcomPort3, VcomPort4, VcomPort5, VcomPort6 })
                {
                    TcpListener listener = new TcpListener(System.Net.IPAddress.Any, port);
                    listener.Start();
                    listener.Stop();
                }
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            Dtu.ClientManager.StopListen();
            Ws.ClientManager.StopListen();
        }
    }

    /// <summary>
    /// A DTU device on a plain socket: frames built and read with 030's DTUMessageBag.
    /// </summary>
    public class FakeDtu : IDisposable
    {
        private readonly TcpClient m_client;
        private readonly NetworkStream m_stream;

        public FakeDtu()
        {
            m_client = new TcpClient();
            m_client.Connect(GprsDtuService.IP, GprsDtuService.DtuPort);
            m_stream = m_client.GetStream();
        }

        public static DTUMessageBag NewBag(int msgID, ulong serial, params object[] data)
        {
            DTUMessageBag bag = new DTUMessageBag(msgID);
            bag.MessageBagHead.DeviceNumber = serial;
            bag.MessageData.AddRange(data);
            return bag;
        }

        public static GPRSDTUDeviceInfo DeviceInfo(ulong serial)
        {
            return new GPRSDTUDeviceInfo
            {
                DeviceType = 7,
                Version = 0x0102,
                DeviceSerialNumber = serial,
                DeviceName = "测试DTU",
                IMEI = "860000000000001",
                ICCID = "89860000000000000001",
                IMSI = "460000000000001",
            };
        }

        public void Send(DTUMessageBag bag)
        {
            Send(bag.ToBytes());
        }

        public void Send(byte[] data)
        {
            m_stream.Write(data, 0, data.Length);
        }

        /// <summary>Registers (FF03) and returns the FF04 answer.</summary>
        public DTUMessageBag Register(ulong serial)
        {
            Send(NewBag(0xFF03, serial, DeviceInfo(serial)));
            return Receive(0xFF04);
        }

        /// <summary>Next frame with the given ID (others, e.g. the time set, are skipped); null on timeout or close.</summary>
        public DTUMessageBag Receive(int msgID, int timeoutMs = 10000)
        {
            DateTime deadline = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < deadline)
            {
                byte[] frame = ReadFrame(deadline);
                if (frame == null)
                {
                    return null;
                }
                DTUMessageBag bag = DTUMessageBag.ParseFromBytes(frame);
                if (bag != null && bag.MessageBagHead.MsgID == msgID)
                {
                    return bag;
                }
            }
            return null;
        }

        /// <summary>True when the service closes the connection within the time.</summary>
        public bool WaitClosed(int timeoutMs = 10000)
        {
            DateTime deadline = DateTime.Now.AddMilliseconds(timeoutMs);
            byte[] buffer = new byte[256];
            while (DateTime.Now < deadline)
            {
                try
                {
                    m_client.ReceiveTimeout = Math.Max(1, (int)(deadline - DateTime.Now).TotalMilliseconds);
                    if (m_stream.Read(buffer, 0, buffer.Length) == 0)
                    {
                        return true;
                    }
                }
                catch (IOException ex)
                {
                    SocketException se = ex.InnerException as SocketException;
                    return se == null || se.SocketErrorCode != SocketError.TimedOut && se.SocketErrorCode != SocketError.WouldBlock;
                }
            }
            return false;
        }

        private byte[] ReadFrame(DateTime deadline)
        {
            byte[] head = ReadExactly(16, deadline);
            if (head == null)
            {
                return null;
            }
            int bodyLength = BitConverter.ToUInt16(head, 14);
            byte[] rest = ReadExactly(bodyLength + 2, deadline);
            if (rest == null)
            {
                return null;
            }
            byte[] frame = new byte[16 + rest.Length];
            Array.Copy(head, frame, 16);
            Array.Copy(rest, 0, frame, 16, rest.Length);
            return frame;
        }

        private byte[] ReadExactly(int count, DateTime deadline)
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
                    m_client.ReceiveTimeout = left;
                    int n = m_stream.Read(buffer, read, count - read);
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

        public void Dispose()
        {
            m_client.Close();
        }
    }

    /// <summary>
    /// The GPRS DTU tool's side of the WS connection, opened as 032 does: WSProtocolHandler.ServerManager.ConnectTo.
    /// </summary>
    public class FakeTool : IDisposable
    {
        private readonly WSProtocolHandler m_handler = new WSProtocolHandler();
        private TcpServerComHandler<WSMessageHead, WSMessageBag> m_comHandler;

        public FakeTool()
        {
            ManualResetEvent connected = new ManualResetEvent(false);
            m_handler.ServerManager.ConnectTo(GprsDtuService.IP, GprsDtuService.WsPort, handler =>
            {
                m_comHandler = handler;
                connected.Set();
            });
            Assert.True(connected.WaitOne(5000));
            Assert.NotNull(m_comHandler);
        }

        /// <summary>Sends a request and returns its response (null on timeout).</summary>
        public WSMessageBag Request(int msgID, params object[] data)
        {
            WSMessageBag bag = new WSMessageBag(msgID);
            bag.MessageData.AddRange(data);
            WSMessageBag response = null;
            ManualResetEvent answered = new ManualResetEvent(false);
            m_comHandler.Communicator.SendMessageBag(bag, (comm, rndMsg, sndMsg, isTimeout, userData) =>
            {
                response = rndMsg;
                answered.Set();
            }, 10000);
            Assert.True(answered.WaitOne(15000));
            return response;
        }

        public void Dispose()
        {
            m_handler.ServerManager.CloseMainConnection();
        }
    }
}
