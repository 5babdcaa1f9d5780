using LanraBex.Entity;
using LanraBex.Windows;
using Xunit;

namespace Tests.WindowsSetting
{
    /// <summary>
    /// The handlers are picked as DeviceSettingManager/DeviceStatusManager pick them. Without the
    /// device SDK the C2000API transport fails, so the byte layout is checked through the layout
    /// methods the handler's GetParam/SetParam call (E210E: SettingFromBytes1001/SettingToBytes1001).
    /// </summary>
    public class SettingHandlerTests
    {
        private static BaseDeviceObject NewDevice()
        {
            BaseDeviceObject obj = new BaseDeviceObject();
            obj.MAC = "00:11:22:33:44:55";
            obj.NetWorkList = new NetWorkParameters[1];
            obj.SocketList = new SocketParameters[1];
            obj.ComList = new ComParameters[1];
            return obj;
        }

        [Fact]
        public void GetSettingHandler_FindsTheHandlerDeclaringTheModelId()
        {
            BaseSettingHandler handler = BaseSettingHandler.GetSettingHandler(784);

            Assert.Equal("E210EHandler", handler.GetType().Name);
            Assert.Equal(784u, handler.ModelId);
            Assert.Equal(524, handler.SettingDataLength);
            Assert.Equal("E210EWHandler", BaseSettingHandler.GetSettingHandler(787).GetType().Name);
            Assert.Equal("N2A1Handler", BaseSettingHandler.GetSettingHandler(553).GetType().Name);
            Assert.NotSame(handler, BaseSettingHandler.GetSettingHandler(784));
            Assert.Null(BaseSettingHandler.GetSettingHandler(1));
        }

        [Fact]
        public void Layout1001_RoundTripsOnePortOneSocket()
        {
            BaseSettingHandler handler = BaseSettingHandler.GetSettingHandler(784);
            BaseDeviceObject obj = NewDevice();
            obj.VerifyPassword = 0x01020304;
            obj.Name = "E210";
            NetWorkParameters net = new NetWorkParameters();
            net.IPAddr = "192.168.1.10";
            net.LocalPort = 21678;
            net.IPNetMask = "255.255.255.0";
            net.IPGateway = "192.168.1.1";
            net.IPDnsServer = "8.8.8.8";
            net.UseStaticIP = 1;
            net.ServerIP = "server.example";
            net.ServerPort = 9000;
            net.WorkMode = 2;
            net.AutoUpload = true;
            net.DeviceID = 7;
            net.NetWorkType = 1;
            net.APSSID = "ap";
            net.STAPwd = "secret";
            net.RegisterData = "REG";
            net.KeepliveSwitch = 1;
            net.KeepPackType = 0;
            net.KeepliveTime = 60;
            net.KeeplivePack = "01 02 0A";
            obj.NetWorkList[0] = net;
            obj.SocketList[0] = new SocketParameters() { WorkMode = 1, LocalPort = 8000, PeerName = "10.0.0.2", PeerPort = 8001, UseSocket = 1 };
            obj.ComList[0] = new ComParameters() { Baudrate = 115200, Databit = 8, Parity = 2, Stopbit = 1, FlowCtrl = 0, IntervalTimeout = 50, MaxFrameLength = 1024, WorkMode = 3, ComForwardingMode = 1 };

            byte[] data = handler.SettingToBytes1001(obj);

            Assert.Equal(524, data.Length);
            Assert.Equal(new byte[] { 4, 3, 2, 1, 192, 168, 1, 10 }, new[] { data[0], data[1], data[2], data[3], data[4], data[5], data[6], data[7] });
            // Static IP is stored as DHCP off (0) on the device.
            Assert.Equal(0, data[20]);
            byte[] bigEndianPassword = handler.SettingToBytes1001(obj, true);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, new[] { bigEndianPassword[0], bigEndianPassword[1], bigEndianPassword[2], bigEndianPassword[3] });

            BaseDeviceObject back = NewDevice();
            handler.SettingFromBytes1001(data, back);

            NetWorkParameters backNet = back.NetWorkList[0];
            Assert.Equal("E210", back.Name);
            Assert.Equal("192.168.1.10", backNet.IPAddr);
            Assert.Equal(21678, backNet.LocalPort);
            Assert.Equal("255.255.255.0", backNet.IPNetMask);
            Assert.Equal("192.168.1.1", backNet.IPGateway);
            Assert.Equal("8.8.8.8", backNet.IPDnsServer);
            Assert.Equal(1, backNet.UseStaticIP);
            Assert.Equal("server.example", backNet.ServerIP);
            Assert.Equal(9000, backNet.ServerPort);
            Assert.Equal(2u, backNet.WorkMode);
            Assert.True(backNet.AutoUpload);
            Assert.Equal(7u, backNet.DeviceID);
            Assert.Equal(1, backNet.NetWorkType);
            Assert.Equal("ap", backNet.APSSID);
            Assert.Equal("secret", backNet.STAPwd);
            Assert.False(backNet.CanSetSTAExtParam);
            Assert.Equal("REG", backNet.RegisterData);
            Assert.Equal((ushort)1, backNet.KeepliveSwitch);
            Assert.Equal(60u, backNet.KeepliveTime);
            Assert.Equal(3u, backNet.KeepPackLen);
            Assert.Equal("01 02 0A", backNet.KeeplivePack);
            SocketParameters socket = back.SocketList[0];
            Assert.Equal(1, socket.WorkMode);
            Assert.Equal(8000, socket.LocalPort);
            Assert.Equal("10.0.0.2", socket.PeerName);
            Assert.Equal(8001, socket.PeerPort);
            Assert.Equal(1, socket.UseSocket);
            ComParameters com = back.ComList[0];
            Assert.Equal(115200, com.Baudrate);
            Assert.Equal(8, com.Databit);
            Assert.Equal(2, com.Parity);
            Assert.Equal(1, com.Stopbit);
            Assert.Equal(50u, com.IntervalTimeout);
            Assert.Equal(1024u, com.MaxFrameLength);
            Assert.Equal(3, com.WorkMode);
            Assert.Equal(1, com.ComForwardingMode);

            // A block longer than 524 carries the station addressing, and it is written back.
            backNet.CanSetSTAExtParam = true;
            backNet.WIFIIP = "172.16.0.5";
            byte[] longer = handler.SettingToBytes1001(back);
            Assert.Equal(540, longer.Length);
            BaseDeviceObject again = NewDevice();
            handler.SettingFromBytes1001(longer, again);
            Assert.Equal("172.16.0.5", again.NetWorkList[0].WIFIIP);
            Assert.Equal("01 02 0A", again.NetWorkList[0].KeeplivePack);
        }

        [Fact]
        public void GetParamAndStatus_FailWithoutTheDeviceSdk()
        {
            BaseSettingHandler handler = BaseSettingHandler.GetSettingHandler(784);
            BaseDeviceObject obj = NewDevice();

            Assert.False(handler.GetParam(obj));
            Assert.Null(obj.NetWorkList[0]);
            Assert.False(handler.GetParam(null));
            Assert.False(handler.GetStatusParam(obj));
        }

        [Theory]
        [InlineData(4099)]
        [InlineData(4098)]
        public void GetStatusParam_OlderFirmwareAfterNewer_UsesTheOlderStatusLength(int modelId)
        {
            BaseSettingHandler handler = BaseSettingHandler.GetSettingHandler(modelId);
            int olderLength = BaseSettingHandler.GetSettingHandler(modelId).StatusDataLength;
            BaseDeviceObject obj = NewDevice();

            obj.Version = "4.3.6.0";
            handler.GetStatusParam(obj);
            obj.Version = "4.2.0.0";
            handler.GetStatusParam(obj);

            Assert.Equal(272, olderLength);
            Assert.Equal(olderLength, handler.StatusDataLength);
        }
    }
}
