using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using LanraBex.GPRSDTUService.DTUCommunication;
using LanraBex.GPRSDTUService.Processing;
using LanraBex.GPRSDTUService.Windows;
using Xunit;

namespace Tests.GPRSDTU
{
    [Collection("GPRSDTU")]
    public class VirtualComTests
    {
        private static byte[] ReadSome(NetworkStream stream, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    break;
                }
                read += n;
            }
            Array.Resize(ref buffer, read);
            return buffer;
        }

        [Fact]
        public void VirtualComClientOnAMappedPort_ExchangesBytesWithItsDtu()
        {
            const ulong serial = 0x2008151433010030;
            int port = GprsDtuService.VcomPort1;
            Assert.True(DTUMappingConfig.Single.Save(new Dictionary<ulong, int> { { serial, port } }));
            LANRABEXProtocolHandler vcom = new LANRABEXProtocolHandler();
            Assert.True(vcom.ClientManager.StartListen(GprsDtuService.IP, port));
            try
            {
                using (FakeDtu dtu = new FakeDtu())
                using (TcpClient client = new TcpClient())
                {
                    Assert.NotNull(dtu.Register(serial));
                    client.Connect(GprsDtuService.IP, port);
                    client.ReceiveTimeout = 5000;
                    NetworkStream stream = client.GetStream();

                    // the DTU is told to start forwarding its serial port
                    DTUMessageBag comOn = dtu.Receive(DTUMessageFuncCode.DTU_COM_On);
                    Assert.NotNull(comOn);
                    Assert.Equal(serial, comOn.MessageBagHead.DeviceNumber);

                    byte[] toDevice = Encoding.ASCII.GetBytes("AT+VER?\r\n");
                    stream.Write(toDevice, 0, toDevice.Length);
                    DTUMessageBag trans = dtu.Receive(DTUMessageFuncCode.COM_DTU_Trans);
                    Assert.NotNull(trans);
                    Assert.Equal(toDevice, (byte[])trans.MessageData[0]);

                    byte[] fromDevice = { 0x01, 0x03, 0x02, 0x00, 0x2A, 0x39, 0x9B };
                    dtu.Send(FakeDtu.NewBag(DTUMessageFuncCode.DTU_COM_Trans, serial, 1, fromDevice));
                    Assert.Equal(fromDevice, ReadSome(stream, fromDevice.Length));
                }
            }
            finally
            {
                vcom.ClientManager.StopListen();
            }
        }

        [Fact]
        public void DtuThatReconnects_KeepsItsVirtualComClient()
        {
            const ulong serial = 0x2008151433010032;
            int port = GprsDtuService.VcomPort6;
            Assert.True(DTUMappingConfig.Single.Save(new Dictionary<ulong, int> { { serial, port } }));
            LANRABEXProtocolHandler vcom = new LANRABEXProtocolHandler();
            Assert.True(vcom.ClientManager.StartListen(GprsDtuService.IP, port));
            try
            {
                using (FakeDtu oldLink = new FakeDtu())
                using (FakeDtu newLink = new FakeDtu())
                using (TcpClient client = new TcpClient())
                {
                    Assert.NotNull(oldLink.Register(serial));
                    client.Connect(GprsDtuService.IP, port);
                    client.ReceiveTimeout = 5000;
                    Assert.NotNull(oldLink.Receive(DTUMessageFuncCode.DTU_COM_On));

                    // the same DTU registers on a new link: the old one is dropped, forwarding goes on over the new one
                    Assert.NotNull(newLink.Register(serial));
                    Assert.NotNull(newLink.Receive(DTUMessageFuncCode.DTU_COM_On));
                    Assert.True(oldLink.WaitClosed());

                    byte[] fromDevice = { 0x01, 0x03, 0x02, 0x00, 0x2B };
                    newLink.Send(FakeDtu.NewBag(DTUMessageFuncCode.DTU_COM_Trans, serial, 1, fromDevice));
                    Assert.Equal(fromDevice, ReadSome(client.GetStream(), fromDevice.Length));
                }
            }
            finally
            {
                vcom.ClientManager.StopListen();
            }
        }

        [Fact]
        public void RefusedVirtualComClient_LeavesTheRegisteredClientOnItsPort()
        {
            const ulong serial = 0x2008151433010033, offlineSerial = 0x2008151433010034;
            int port = GprsDtuService.VcomPort1;
            Assert.True(DTUMappingConfig.Single.Save(new Dictionary<ulong, int> { { serial, port } }));
            LANRABEXProtocolHandler vcom = new LANRABEXProtocolHandler();
            Assert.True(vcom.ClientManager.StartListen(GprsDtuService.IP, port));
            try
            {
                using (FakeDtu dtu = new FakeDtu())
                using (TcpClient client = new TcpClient())
                {
                    Assert.NotNull(dtu.Register(serial));
                    client.Connect(GprsDtuService.IP, port);
                    client.ReceiveTimeout = 5000;
                    Assert.NotNull(dtu.Receive(DTUMessageFuncCode.DTU_COM_On));

                    // the port is mapped to a DTU that is offline: a second connection is refused
                    Assert.True(DTUMappingConfig.Single.Save(new Dictionary<ulong, int> { { offlineSerial, port } }));
                    using (TcpClient refused = new TcpClient())
                    {
                        refused.Connect(GprsDtuService.IP, port);
                        refused.ReceiveTimeout = 5000;
                        try
                        {
                            Assert.Equal(0, refused.GetStream().Read(new byte[16], 0, 16));
                        }
                        catch (IOException)
                        {
                            // a reset is a close too
                        }
                    }

                    Assert.True(DTUMappingConfig.Single.Save(new Dictionary<ulong, int> { { serial, port } }));
                    byte[] fromDevice = { 0x01, 0x03, 0x02, 0x00, 0x2C };
                    dtu.Send(FakeDtu.NewBag(DTUMessageFuncCode.DTU_COM_Trans, serial, 1, fromDevice));
                    Assert.Equal(fromDevice, ReadSome(client.GetStream(), fromDevice.Length));
                }
            }
            finally
            {
                vcom.ClientManager.StopListen();
            }
        }

        [Fact]
        public void VirtualComClient_IsClosedWhenItsDtuIsOffline()
        {
            const ulong serial = 0x2008151433010031;
            int port = GprsDtuService.VcomPort2;
            Assert.True(DTUMappingConfig.Single.Save(new Dictionary<ulong, int> { { serial, port } }));
            LANRABEXProtocolHandler vcom = new LANRABEXProtocolHandler();
            Assert.True(vcom.ClientManager.StartListen(GprsDtuService.IP, port));
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.Connect(GprsDtuService.IP, port);
                    client.ReceiveTimeout = 5000;
                    Assert.Equal(0, client.GetStream().Read(new byte[16], 0, 16));
                }
            }
            catch (IOException)
            {
                // a reset is a close too
            }
            finally
            {
                vcom.ClientManager.StopListen();
            }
        }
    }
}
