using System;
using System.IO;
using System.Net.Sockets;
using WelneTro.BaseService;
using WelneTro.Communication;
using WelneTro.Communication.CheckCodeAlgorithm;
using WelneTro.Communication.Sockets;

namespace Tests.Comm
{
    /// <summary>16-byte head: [fix][msgID][orderID][bodyLength], little-endian; a 4-byte sum follows the body.</summary>
    public class TestHead : MessageBagHead
    {
        public const int FIX = 0x1A2B3C4D;
        public const int LENGTH = 16;

        public TestHead(int msgID) : base(msgID) { }

        public override int BodyLengthOffSet { get { return 12; } }
        public override bool IsSucceeded { get { return true; } }

        public override byte[] ToBytes()
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(FIX); w.Write(MsgID); w.Write(OrderID); w.Write(BodyLength);
            return ms.ToArray();
        }

        public static TestHead Parse(byte[] b)
        {
            if (b == null || b.Length != LENGTH || BitConverter.ToInt32(b, 0) != FIX) return null;
            return new TestHead(BitConverter.ToInt32(b, 4)) { OrderID = BitConverter.ToInt32(b, 8), BodyLength = BitConverter.ToInt32(b, 12) };
        }
    }

    /// <summary>Body is raw bytes.</summary>
    public class TestBag : MessageBag<TestHead>
    {
        public TestBag(TestHead head) : base(head) { }
        public TestBag(int msgID, byte[] data) : base(new TestHead(msgID)) { Data = data; }

        public byte[] Data { get; set; }

        public override byte[] BodyToBytes() { return Data ?? new byte[0]; }
        public override void ParseBody(byte[] body) { Data = body; }

        public override byte[] ToBytes()
        {
            byte[] body = BodyToBytes();
            MessageBagHead.BodyLength = body.Length;
            var ms = new MemoryStream();
            ms.Write(MessageBagHead.ToBytes(), 0, TestHead.LENGTH);
            ms.Write(body, 0, body.Length);
            uint sum = CheckCodeAlgorithmHelper.Sum(ms.ToArray());
            ms.Write(BitConverter.GetBytes(sum), 0, 4);
            return ms.ToArray();
        }
    }

    /// <summary>APM client; checks timeouts every 100 ms and runs timeout callbacks off the UI thread.</summary>
    public class TestTcpClient : TcpClient<TestHead, TestBag>
    {
        protected TestTcpClient(Socket socket) : base(socket) { }
        public TestTcpClient(string ip, int port) : base(ip, port, SocketImpMode.APM) { }

        public override int MsgHeadLength { get { return TestHead.LENGTH; } }
        public override int TimeoutCheckInterval { get { return 100; } }
        protected override bool FireMessageBagCallBackOnMainThreadWhenTimeout { get { return false; } }
        protected override TestHead ParseHead(byte[] data) { return TestHead.Parse(data); }
        protected override TestBag MessageBagByMsgHead(TestHead head) { return new TestBag(head); }
    }

    /// <summary>The same client in SAEA mode (SocketAsyncEventArgs with pooled send buffers).</summary>
    public class SaeaTestTcpClient : TestTcpClient
    {
        protected SaeaTestTcpClient(Socket socket) : base(socket) { }
        public SaeaTestTcpClient(string ip, int port) : base(ip, port) { SetImpMode(SocketImpMode.SAEA); }
    }

    /// <summary>The same client, wrapping every bag in the wrap protocol and sending keep-alives every 100 ms.</summary>
    public class WrapTestTcpClient : TestTcpClient
    {
        protected WrapTestTcpClient(Socket socket) : base(socket) { }
        public WrapTestTcpClient(string ip, int port) : base(ip, port) { }

        public override int KeepAliveCheckInterval { get { return 100; } }
        protected override bool ShouldUseWrapMessageBagKeepAlive { get { return true; } }
    }

    /// <summary>Server-side handler: msg 1 is echoed back as msg 0x10001 with the same OrderID; other IDs go unanswered.</summary>
    public class EchoClientHandler : TcpClientComHandler<TestHead, TestBag>
    {
        public static volatile Action<TestBag> Received;

        public EchoClientHandler(TestTcpClient tcpClient) : base(tcpClient) { }

        protected override void RegisterMessageBagHandler()
        {
            RegisterMessageBagHandler(1, (comm, bag) =>
            {
                var received = Received;
                if (received != null) received(bag);
                comm.SendResponseMessageBag(new TestBag(0x10001, bag.Data), bag.OrderID);
            });
        }
    }

    public class EchoClientManager : BaseClientManager<TestHead, TestBag, TestTcpClient>
    {
        protected override TcpClientComHandler<TestHead, TestBag> NewTcpClientComHandler(TestTcpClient tcpClient)
        {
            return new EchoClientHandler(tcpClient);
        }
    }

    public class TestServerManager : BaseServerManager<TestHead, TestBag, TestTcpClient>
    {
    }

    /// <summary>UDP bag: the same head and raw body as TestBag, plus the peer address.</summary>
    public class TestUdpBag : UdpMessageBag<TestHead>
    {
        public TestUdpBag(TestHead head) : base(head) { }

        public byte[] Data { get; set; }

        public override byte[] BodyToBytes() { return Data ?? new byte[0]; }
        public override void ParseBody(byte[] body) { Data = body; }
        public override byte[] ToBytes() { return new TestBag(MessageBagHead.MsgID, Data).ToBytes(); }
    }

    /// <summary>UDP endpoint bound to the given address and port.</summary>
    public class TestUdpCommunicator : UdpCommunicator<TestHead, TestUdpBag>
    {
        public TestUdpCommunicator(string ip, int port) : base(ip, port) { }
    }
}
