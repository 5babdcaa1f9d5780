using System;
using System.Text;
using LanraBex.DeviceAPI;
using Xunit;

namespace Tests.DeviceAPI
{
    /// <summary>
    /// With no native SDK on the machine every call meets DllNotFoundException, and each wrapper
    /// must answer with the fallback its code gives instead of throwing.
    /// </summary>
    public class SdkAbsentTests
    {
        [Fact]
        public void C2000API_SearchAndModelLookup_ReportNothingFound()
        {
            var found = new DEVICEINFO[300];
            var model = new C2000MODEL[1];
            var name = new StringBuilder(256);

            lock (C2000API.s_C2000APILock)
            {
                Assert.Equal(0, C2000API.SearchDevice(found, found.Length, 1000));
                Assert.Equal(0, C2000API.GetC2000ModelInfo(0x25F, model));
                Assert.Equal(0, C2000API.GetAllModelID(new uint[500], 500));
                C2000API.GetModelString(0x25F, name, 256);
            }

            Assert.Null(found[0].strMAC);
            Assert.Equal(0u, model[0].dwComCount);
            Assert.Equal("", name.ToString());
        }

        [Fact]
        public void C2000API_DeviceCalls_FailWithoutTouchingTheCallersBuffers()
        {
            string mac = "00:11:22:33:44:55";
            var info = new DEVICEINFO();
            var nets = new C2000NETSETTING[1];
            var socks = new C2000SOCKETSETTING[2];
            var coms = new C2000COMSETTING[2];
            int netCount = nets.Length, sockCount = socks.Length, comCount = coms.Length;
            byte[] reply = new byte[8];
            int replyLength = reply.Length;

            Assert.Equal(0, C2000API.GetDeviceInfo(mac, ref info, 200));
            Assert.Equal(0, C2000API.GetC2000Setting(mac, nets, ref netCount, socks, ref sockCount, coms, ref comCount, 5000));
            Assert.Equal(0, C2000API.ApplySetting(mac, 1000));
            Assert.False(C2000API.VerifyC2000Password(mac, 0, 500));
            Assert.False(C2000API.ResetC2000Password(mac, 0, 1000));
            Assert.False(C2000API.SendDataToC2000(mac, 0xFF41, new byte[2], 2, reply, ref replyLength, 2000));
            Assert.False(C2000API.CreateSocket(17, uint.MaxValue, 21678, 100));
            Assert.Equal(0, C2000API.GetLastSettingError());

            Assert.Equal(1, netCount);
            Assert.Equal(2, sockCount);
            Assert.Equal(8, replyLength);
        }

        [Fact]
        public void KonNaDAPI_ConnectionsAndCommands_ReturnTheirDocumentedFallbacks()
        {
            IntPtr udp = KonNaDAPI.CreateUdpConnectW();
            IntPtr tcp = KonNaDAPI.CreateTcpConnectW("127.0.0.1", 21678);
            int recvLength = 16;

            Assert.Equal(IntPtr.Zero, udp);
            Assert.Equal(IntPtr.Zero, tcp);
            Assert.False(KonNaDAPI.KanNaDHandleIsTrue(udp));
            Assert.Equal(2, KonNaDAPI.CloseKndHandle(udp));
            Assert.Equal(0, KonNaDAPI.C2000_SearchNetworkDevice(udp, new SearchNetworkDeviceInfo[4], 4));
            Assert.Equal(3, KonNaDAPI.C2000_SetSetting(udp, IntPtr.Zero, new byte[4], 4));
            Assert.Equal(1, KonNaDAPI.SyncModbusCmd(IntPtr.Zero, 3, 0, 1, new byte[2], 2, ref recvLength, 100));
            Assert.Equal(-1, KonNaDAPI.DoC2000ProtocolFunction(udp, IntPtr.Zero, 1, new byte[1], 1, 1, new byte[16], ref recvLength, 100));
            Assert.Equal(-1, KonNaDAPI.KND_GetDeviceConfigInfo(0, null, 0));
        }

        [Fact]
        public void KonNaDAPI_AsynModbusAndHalfFloatSplit_ReportFailureWithoutTheSdk()
        {
            short reg = 7;
            Assert.Equal(0, KonNaDAPI.AsynModbusCmd(IntPtr.Zero, 3, 0, 1, new byte[2], 2, null, IntPtr.Zero, 0, 100));
            Assert.NotEqual(0, KonNaDAPI.KND_DismantleHalfFloat(ref reg, 1.5f));
            Assert.Equal(7, reg);
        }

        [Fact]
        public void KonNaDAPI_HandleCheck_RejectsErrorCodesUpTo65535()
        {
            Assert.False(KonNaDAPI.KanNaDHandleIsTrue(new IntPtr(65535)));
            Assert.True(KonNaDAPI.KanNaDHandleIsTrue(new IntPtr(65536)));
        }
    }
}
