using System;
using System.Threading;
using System.Threading.Tasks;
using WelneTro.Communication;
using WelneTro.Communication.SSLs.UiOverlapped;
using WelneTro.UiMessage;
using Xunit;

namespace Tests.Comm
{
    /// <summary>Overlapped communicator (listener + client) on the plain-TCP stand-in of the native socket library.</summary>
    public class TestOverlapped : OverlappedCommunicator<TestHead, TestBag>
    {
        public TestOverlapped(ServerInfo serverInfo) : base(serverInfo) { }
        protected TestOverlapped(UiOverlappedSocket socket) : base(socket) { }

        public override int MsgHeadLength { get { return TestHead.LENGTH; } }
        protected override TestHead ParseHead(byte[] data) { return TestHead.Parse(data); }
        protected override TestBag MessageBagByMsgHead(TestHead head) { return new TestBag(head); }

        // an accepted session answers msg 1 with 0x10001 and the same data
        protected override void ProcessMessageBagReceived(object sender, MessageBagEventArgs<TestHead, TestBag> e)
        {
            if (e.MessageBag.MessageBagHead.MsgID == 1)
            {
                SendResponseMessageBag(new TestBag(0x10001, e.MessageBag.Data), e.MessageBag.OrderID);
            }
        }
    }

    public class OverlappedCommunicatorTests
    {
        [Fact]
        public void OverlappedClient_ConnectsToOverlappedListener_AndGetsItsResponse()
        {
            OverlappedCommunicator<TestHead, TestBag>.AsyncProcessCommMethod = (method, args) => method.DynamicInvoke(args);
            var server = new TestOverlapped(new ServerInfo { ServerAddress = "127.0.0.1", ServerPort = 42010 });
            var client = new TestOverlapped(new ServerInfo { ServerAddress = "127.0.0.1", ServerPort = 42010 });
            try
            {
                var sessions = 0;
                server.ClientConnected += (s, e) => Interlocked.Increment(ref sessions);
                server.BeginListen();

                var connected = new ManualResetEventSlim();
                client.BeginConnect(() => connected.Set());
                Assert.True(connected.Wait(TimeSpan.FromSeconds(5)), "client did not connect");

                var response = new TaskCompletionSource<TestBag>();
                client.SendMessageBag(new TestBag(1, new byte[] { 7, 8 }), (comm, rnd, rst) => response.TrySetResult(rnd));

                Assert.True(response.Task.Wait(TimeSpan.FromSeconds(5)), "no response");
                Assert.NotNull(response.Task.Result);
                Assert.Equal(new byte[] { 7, 8 }, response.Task.Result.Data);
                Assert.Equal(1, sessions);
            }
            finally
            {
                client.Close();
                server.EndListen();
            }
        }
    }
}
