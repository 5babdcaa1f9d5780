using System;
using System.Collections.Concurrent;
using System.Threading;
using SyvoRo.NetAssistant;
using Xunit;

namespace Tests.Tools
{
    public class NetAssistantManagerTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

        private static ConnectInfo Connect(int port)
        {
            ConnectInfo client = null;
            string error = "not called";
            ManualResetEventSlim done = new ManualResetEventSlim();
            TCPClientManager.Single.ConnectTo("127.0.0.1", port, (info, err) => { client = info; error = err; done.Set(); });
            Assert.True(done.Wait(Wait));
            Assert.True(client != null, error);
            return client;
        }

        [Fact]
        public void TcpServerAndClient_ExchangeBytesAndReportTheClose()
        {
            TCPServerManager server = new TCPServerManager();
            BlockingCollection<ConnectInfo> accepted = new BlockingCollection<ConnectInfo>();
            BlockingCollection<byte[]> atServer = new BlockingCollection<byte[]>();
            BlockingCollection<byte[]> atClient = new BlockingCollection<byte[]>();
            int serverSideClosed = 0;
            server.NewConnected += (s, e) =>
            {
                e.Connect.ReceivedData += (s2, e2) => atServer.Add(e2.Data);
                e.Connect.DisConnected += (s2, e2) => Interlocked.Increment(ref serverSideClosed);
                e.Connect.StartReceiveData();
                accepted.Add(e.Connect);
            };
            string error;
            Assert.True(server.StartListen("127.0.0.1", 46010, out error), error);
            try
            {
                Assert.True(server.IsListening);
                ConnectInfo client = Connect(46010);
                int clientSideClosed = 0;
                client.ReceivedData += (s, e) => atClient.Add(e.Data);
                client.DisConnected += (s, e) => Interlocked.Increment(ref clientSideClosed);
                client.StartReceiveData();

                ConnectInfo peer;
                Assert.True(accepted.TryTake(out peer, Wait));
                Assert.Equal("127.0.0.1:46010", client.Desc);
                Assert.Equal("TCP", peer.ProtocolType);

                Assert.True(client.SendData(new byte[] { 1, 2, 3 }, out error), error);
                byte[] data;
                Assert.True(atServer.TryTake(out data, Wait));
                Assert.Equal(new byte[] { 1, 2, 3 }, data);

                Assert.True(peer.SendData(new byte[] { 0xAA, 0x55 }, out error), error);
                Assert.True(atClient.TryTake(out data, Wait));
                Assert.Equal(new byte[] { 0xAA, 0x55 }, data);

                // Closing one end: each side reports its close once, and the closed side refuses to send.
                client.Dispose();
                client.Dispose();
                SpinWait.SpinUntil(() => Volatile.Read(ref serverSideClosed) > 0, Wait);
                Thread.Sleep(100);
                Assert.Equal(1, Volatile.Read(ref serverSideClosed));
                Assert.Equal(1, Volatile.Read(ref clientSideClosed));
                Assert.False(client.SendData(new byte[] { 1 }, out error));
                Assert.NotEmpty(error);
            }
            finally
            {
                server.StopListen();
            }
            Assert.False(server.IsListening);
        }

        [Fact]
        public void TcpServer_StoppedOrPortTaken_RefusesConnectionsAndReportsWhy()
        {
            TCPServerManager first = new TCPServerManager();
            TCPServerManager second = new TCPServerManager();
            string error;
            Assert.True(first.StartListen("127.0.0.1", 46011, out error), error);
            Assert.False(second.StartListen("127.0.0.1", 46011, out error));
            Assert.NotEmpty(error);
            Assert.False(second.IsListening);
            first.StopListen();

            ConnectInfo client = new ConnectInfo();
            string connectError = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            TCPClientManager.Single.ConnectTo("127.0.0.1", 46011, (info, err) => { client = info; connectError = err; done.Set(); });
            Assert.True(done.Wait(Wait));
            Assert.Null(client);
            Assert.False(string.IsNullOrEmpty(connectError));
        }

        [Fact]
        public void Udp_SendsFromTheListeningSocketAndReportsTheSender()
        {
            UDPManager a = new UDPManager();
            UDPManager b = new UDPManager();
            BlockingCollection<ReceivedDataEventArgs> atB = new BlockingCollection<ReceivedDataEventArgs>();
            b.ReceivedData += (s, e) => atB.Add(e);
            string error;
            Assert.False(a.SendData(new byte[] { 1 }, "127.0.0.1", 46021, out error));
            Assert.NotEmpty(error);

            Assert.True(a.StartListen("127.0.0.1", 46020, out error), error);
            Assert.True(b.StartListen("127.0.0.1", 46021, out error), error);
            try
            {
                Assert.True(a.SendData(new byte[] { 9, 8, 7 }, "127.0.0.1", 46021, out error), error);
                ReceivedDataEventArgs received;
                Assert.True(atB.TryTake(out received, Wait));
                Assert.Equal(new byte[] { 9, 8, 7 }, received.Data);
                Assert.Equal("127.0.0.1:46020", received.Connect.Desc);
                Assert.Equal("UDP", received.Connect.ProtocolType);
            }
            finally
            {
                a.StopListen();
                b.StopListen();
            }
            Assert.False(b.IsListening);
        }
    }
}
