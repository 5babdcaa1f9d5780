using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using WelneTro.BaseService;
using WelneTro.Communication;
using Xunit;

namespace Tests.Comm
{
    /// <summary>
    /// The TCP framework on 127.0.0.1 (ports 42000-42019): listener dispatch by MsgID, OrderID
    /// request/response, timeouts, wrap keep-alive, outgoing ConnectTo.
    /// </summary>
    public class TcpMessagingTests
    {
        private const string IP = "127.0.0.1";
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

        private static TestTcpClient ConnectClient(int port)
        {
            var client = new TestTcpClient(IP, port);
            var opened = new ManualResetEventSlim();
            client.Opened += (s, e) => opened.Set();
            client.Connect();
            Assert.True(opened.Wait(Wait), "client did not connect");
            client.Set();
            return client;
        }

        [Fact]
        public void Listener_AcceptsClient_DispatchesBagByMsgIDToItsHandler()
        {
            var manager = new EchoClientManager();
            var received = new TaskCompletionSource<TestBag>();
            EchoClientHandler.Received = bag => received.TrySetResult(bag);
            Assert.True(manager.StartListen(IP, 42000));
            TestTcpClient client = null;
            try
            {
                client = ConnectClient(42000);
                client.SendNotifyMessageBag(new TestBag(1, new byte[] { 1, 2, 3 }));

                Assert.True(received.Task.Wait(Wait), "handler for MsgID 1 was not called");
                Assert.Equal(new byte[] { 1, 2, 3 }, received.Task.Result.Data);
                Assert.Equal(1, manager.TcpClientComHandlerCount);
            }
            finally
            {
                if (client != null) client.Close();
                manager.StopListen();
                EchoClientHandler.Received = null;
            }
        }

        [Fact]
        public void Request_GetsItsResponse_MatchedByOrderID()
        {
            var manager = new EchoClientManager();
            Assert.True(manager.StartListen(IP, 42001));
            TestTcpClient client = null;
            try
            {
                client = ConnectClient(42001);
                var first = new TaskCompletionSource<Tuple<TestBag, TestBag, bool>>();
                var second = new TaskCompletionSource<Tuple<TestBag, TestBag, bool>>();
                var req1 = new TestBag(1, new byte[] { 11 });
                var req2 = new TestBag(1, new byte[] { 22 });
                int order1 = client.SendMessageBag(req1, (c, rsp, req, timeout, u) => first.TrySetResult(Tuple.Create(rsp, req, timeout)), 5000);
                int order2 = client.SendMessageBag(req2, (c, rsp, req, timeout, u) => second.TrySetResult(Tuple.Create(rsp, req, timeout)), 5000);

                Assert.NotEqual(0, order1);
                Assert.NotEqual(order1, order2);
                Assert.True(first.Task.Wait(Wait) && second.Task.Wait(Wait), "no response");
                Assert.False(first.Task.Result.Item3);
                Assert.Same(req1, first.Task.Result.Item2);
                Assert.Equal(order1, first.Task.Result.Item1.OrderID);
                Assert.Equal(0x10001, first.Task.Result.Item1.MessageBagHead.MsgID);
                Assert.Equal(new byte[] { 11 }, first.Task.Result.Item1.Data);
                Assert.True(first.Task.Result.Item1.IsCallbackMsg);
                Assert.Same(req2, second.Task.Result.Item2);
                Assert.Equal(new byte[] { 22 }, second.Task.Result.Item1.Data);
            }
            finally
            {
                if (client != null) client.Close();
                manager.StopListen();
            }
        }

        [Fact]
        public void SaeaClient_SendsLargeRequestInParts_AndGetsItsResponse()
        {
            var manager = new EchoClientManager();
            Assert.True(manager.StartListen(IP, 42007));
            var client = new SaeaTestTcpClient(IP, 42007);
            try
            {
                var opened = new ManualResetEventSlim();
                client.Opened += (s, e) => opened.Set();
                client.Connect();
                Assert.True(opened.Wait(Wait), "client did not connect");
                client.Set();

                byte[] data = new byte[5000]; // queued as 2048 + 2048 + 924 bytes
                new Random(1).NextBytes(data);
                var done = new TaskCompletionSource<TestBag>();
                client.SendMessageBag(new TestBag(1, data), (c, rsp, req, timeout, u) => done.TrySetResult(rsp), 5000);

                Assert.True(done.Task.Wait(Wait), "no response");
                Assert.NotNull(done.Task.Result);
                Assert.Equal(data, done.Task.Result.Data);
            }
            finally
            {
                client.Close();
                manager.StopListen();
            }
        }

        [Fact]
        public void Request_WithNoAnswer_TimesOut_AndCallbackSaysSo()
        {
            var manager = new EchoClientManager();
            Assert.True(manager.StartListen(IP, 42002));
            TestTcpClient client = null;
            try
            {
                client = ConnectClient(42002);
                var done = new TaskCompletionSource<Tuple<TestBag, TestBag, bool, object>>();
                var req = new TestBag(2, new byte[] { 9 }); // no handler for MsgID 2 on the server
                var started = DateTime.Now;
                client.SendMessageBag(req, (c, rsp, rq, timeout, u) => done.TrySetResult(Tuple.Create(rsp, rq, timeout, u)), 300, "user");

                Assert.True(done.Task.Wait(Wait), "timeout callback not called");
                Assert.True(DateTime.Now - started >= TimeSpan.FromMilliseconds(290));
                Assert.Null(done.Task.Result.Item1);
                Assert.Same(req, done.Task.Result.Item2);
                Assert.True(done.Task.Result.Item3);
                Assert.Equal("user", done.Task.Result.Item4);
                Assert.True(client.IsOpen);
            }
            finally
            {
                if (client != null) client.Close();
                manager.StopListen();
            }
        }

        [Fact]
        public void PendingRequest_GetsTimeoutCallback_WhenConnectionIsClosed()
        {
            var manager = new EchoClientManager();
            Assert.True(manager.StartListen(IP, 42003));
            try
            {
                var client = ConnectClient(42003);
                var done = new TaskCompletionSource<bool>();
                client.SendMessageBag(new TestBag(2, new byte[0]), (c, rsp, rq, timeout, u) => done.TrySetResult(timeout && rsp == null), 0);
                client.Close();

                Assert.True(done.Task.Wait(Wait), "callback not flushed on close");
                Assert.True(done.Task.Result);
            }
            finally
            {
                manager.StopListen();
            }
        }

        [Fact]
        public void PendingRequest_GetsTimeoutCallback_WhenClosed_WithPerMsgIDThreadChoiceSet()
        {
            var manager = new EchoClientManager();
            Assert.True(manager.StartListen(IP, 42008));
            try
            {
                var client = ConnectClient(42008);
                client.ShouldFireMessageBagCallBackOnMainThread = msgID => false;
                var done = new TaskCompletionSource<bool>();
                client.SendMessageBag(new TestBag(2, new byte[0]), (c, rsp, rq, timeout, u) => done.TrySetResult(timeout && rsp == null), 0);
                client.Close();

                Assert.True(done.Task.Wait(Wait), "callback not flushed on close");
                Assert.True(done.Task.Result);
            }
            finally
            {
                manager.StopListen();
            }
        }

        [Fact]
        public void WrapKeepAlive_IsSentAsWrapFrame_AndReceivedKeepAliveIsSkipped()
        {
            var listener = new TcpListener(IPAddress.Parse(IP), 42004);
            listener.Start();
            WrapTestTcpClient client = null;
            try
            {
                client = new WrapTestTcpClient(IP, 42004);
                var received = new TaskCompletionSource<TestBag>();
                client.MessageBagReceived += (s, e) => received.TrySetResult(e.MessageBag);
                var opened = new ManualResetEventSlim();
                client.Opened += (s, e) => opened.Set();
                client.Connect();
                using (var server = listener.AcceptTcpClient())
                {
                    server.ReceiveTimeout = 5000;
                    var stream = server.GetStream();
                    Assert.True(opened.Wait(Wait), "client did not connect");
                    client.Set();

                    // keep-alive: wrap head [0x0EFF0EFF][1][0x00010002][8] + DateTime + sum
                    byte[] keepAlive = ReadWrapFrame(stream);
                    Assert.Equal(0x0EFF0EFF, BitConverter.ToInt32(keepAlive, 0));
                    Assert.Equal(0x00010002, BitConverter.ToInt32(keepAlive, 8));
                    Assert.Equal(8, BitConverter.ToInt32(keepAlive, 12));
                    Assert.True(Math.Abs((DateTime.FromOADate(BitConverter.ToDouble(keepAlive, 16)) - DateTime.Now).TotalSeconds) < 10);

                    // a bag goes out wrapped in msg 0x00010001
                    client.SendNotifyMessageBag(new TestBag(7, new byte[] { 5, 6 }));
                    byte[] wrapped = ReadWrapFrame(stream);
                    Assert.Equal(0x00010001, BitConverter.ToInt32(wrapped, 8));

                    // the client skips a keep-alive and unwraps the bag that follows it
                    byte[] back = new byte[keepAlive.Length + wrapped.Length];
                    Buffer.BlockCopy(keepAlive, 0, back, 0, keepAlive.Length);
                    Buffer.BlockCopy(wrapped, 0, back, keepAlive.Length, wrapped.Length);
                    stream.Write(back, 0, back.Length);

                    Assert.True(received.Task.Wait(Wait), "wrapped bag not received");
                    Assert.Equal(7, received.Task.Result.MessageBagHead.MsgID);
                    Assert.Equal(new byte[] { 5, 6 }, received.Task.Result.Data);
                    Assert.True(client.IsOpen);
                }
            }
            finally
            {
                if (client != null) client.Close();
                listener.Stop();
            }
        }

        private static byte[] ReadWrapFrame(NetworkStream stream)
        {
            byte[] head = ReadExactly(stream, 16);
            int bodyLength = BitConverter.ToInt32(head, 12);
            byte[] rest = ReadExactly(stream, bodyLength + 4);
            byte[] frame = new byte[16 + rest.Length];
            Buffer.BlockCopy(head, 0, frame, 0, 16);
            Buffer.BlockCopy(rest, 0, frame, 16, rest.Length);
            uint sum = 0;
            for (int i = 0; i < frame.Length - 4; i++) sum += frame[i];
            Assert.Equal(sum, BitConverter.ToUInt32(frame, frame.Length - 4));
            return frame;
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0) throw new EndOfStreamException();
                read += n;
            }
            return buffer;
        }

        [Fact]
        public void ServerManager_ConnectTo_ExchangesABag_AndCloseMainConnectionCloses()
        {
            var listenerSide = new EchoClientManager();
            Assert.True(listenerSide.StartListen(IP, 42005));
            var serverManager = new TestServerManager();
            try
            {
                var response = new TaskCompletionSource<TestBag>();
                TcpServerComHandler<TestHead, TestBag> connected = null;
                serverManager.ConnectTo(IP, 42005, handler =>
                {
                    connected = handler;
                    handler.Communicator.SendMessageBag(new TestBag(1, new byte[] { 42 }),
                        (c, rsp, req, timeout, u) => response.TrySetResult(rsp), 5000);
                });

                Assert.True(response.Task.Wait(Wait), "no response over the outgoing connection");
                Assert.NotNull(response.Task.Result);
                Assert.Equal(new byte[] { 42 }, response.Task.Result.Data);
                Assert.True(serverManager.IsDoingMainConnection);
                Assert.Same(connected, serverManager.MainTcpServerComHandler);

                var communicator = connected.Communicator;
                serverManager.CloseMainConnection();
                Assert.False(communicator.IsOpen);
                Assert.False(serverManager.IsDoingMainConnection);
            }
            finally
            {
                serverManager.CloseMainConnection();
                listenerSide.StopListen();
            }
        }

        [Fact]
        public void UdpCommunicator_Close_ClosesItsBoundSocket()
        {
            // Under Mono the Windows-only SIO_UDP_CONNRESET control fails after Bind, so IsOpen
            // stays false here, but the socket is bound to the port all the same.
            var udp = new TestUdpCommunicator(IP, 42011);
            var socket = (Socket)typeof(WelneTro.Communication.Sockets.UdpCommunicator<TestHead, TestUdpBag>)
                .GetField("m_socket", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(udp);
            Assert.Equal(42011, ((IPEndPoint)socket.LocalEndPoint).Port);

            udp.Close();

            Assert.False(udp.IsOpen);
            Assert.Throws<ObjectDisposedException>(() => socket.LocalEndPoint);
        }

        [Fact]
        public void ServerManager_ConnectTo_ClosedPort_CallsActionWithNull()
        {
            var serverManager = new TestServerManager();
            var called = new TaskCompletionSource<TcpServerComHandler<TestHead, TestBag>>();
            serverManager.ConnectTo(IP, 42006, handler => called.TrySetResult(handler));

            Assert.True(called.Task.Wait(Wait), "connect action not called on failure");
            Assert.Null(called.Task.Result);
            Assert.False(serverManager.IsDoingMainConnection);
        }
    }
}
