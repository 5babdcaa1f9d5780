using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LanraBex.Comm;
using Xunit;

namespace Tests.Base
{
    public class VCommTests
    {
        [Fact]
        public void Connection_WritesToServerAndRaisesReceiveDataForServerBytes()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 41001);
            listener.Start();
            VComm comm = new VComm();
            try
            {
                byte[] received = null;
                ManualResetEvent receivedEvent = new ManualResetEvent(false);
                comm.ReceiveData += (c, data) => { received = data; receivedEvent.Set(); };

                Assert.True(comm.Connection("127.0.0.1", 41001));
                Assert.Equal("127.0.0.1", comm.ServerIP);
                Assert.Equal(41001, comm.Port);

                using (Socket server = listener.AcceptSocket())
                {
                    server.ReceiveTimeout = 5000;
                    comm.Write(new byte[] { 0x44, 0xFF, 0x00, 0xBB, 0x01 });
                    byte[] buffer = new byte[16];
                    int count = 0;
                    while (count < 5)
                    {
                        count += server.Receive(buffer, count, buffer.Length - count, SocketFlags.None);
                    }
                    Assert.Equal(new byte[] { 0x44, 0xFF, 0x00, 0xBB, 0x01 }, new ArraySegment<byte>(buffer, 0, count));

                    server.Send(new byte[] { 1, 2, 3 });
                    Assert.True(receivedEvent.WaitOne(5000));
                    Assert.Equal(new byte[] { 1, 2, 3 }, received);
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ServerResetOrCloseRaisesLostConnectedAndLeavesTheCommDisposed(bool reset)
        {
            int port = reset ? 41002 : 41004;
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            try
            {
                VComm comm = new VComm();
                ManualResetEvent lost = new ManualResetEvent(false);
                comm.LostConnected += c => lost.Set();
                Assert.True(comm.Connection("127.0.0.1", port));
                Socket server = listener.AcceptSocket();
                if (reset) server.LingerState = new LingerOption(true, 0);
                server.Close();
                Assert.True(lost.WaitOne(5000));
                Thread.Sleep(200);
                // the receive thread disposed the broken socket without throwing; disposing again is quiet
                comm.Dispose();
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void ConnectionToClosedPortReturnsFalse()
        {
            Assert.False(new VComm().Connection("127.0.0.1", 41003));
        }
    }
}
