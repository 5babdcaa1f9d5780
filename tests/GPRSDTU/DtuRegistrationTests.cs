using System;
using System.Reflection;
using System.Threading;
using LanraBex.GPRSDTUService.DTUCommunication;
using LanraBex.GPRSDTUService.Processing;
using Xunit;

namespace Tests.GPRSDTU
{
    [Collection("GPRSDTU")]
    public class DtuRegistrationTests
    {
        [Fact]
        public void Register_IsAnswered_HeartbeatAnswered_AndTimeIsSet()
        {
            const ulong serial = 0x2008151433010001;
            using (FakeDtu dtu = new FakeDtu())
            {
                DTUMessageBag ff04 = dtu.Register(serial);
                Assert.NotNull(ff04);
                Assert.Equal(serial, ff04.MessageBagHead.DeviceNumber);
                Assert.Equal((byte)0x00, ff04.MessageData[0]);
                var device = DTUDeviceManager.Single.GetGPRSDTUDeviceInfo(serial);
                Assert.NotNull(device.Value);
                Assert.Equal("测试DTU", device.Key.DeviceName);
                Assert.Equal("89860000000000000001", device.Key.ICCID);

                dtu.Send(FakeDtu.NewBag(0xFF05, serial));
                DTUMessageBag ff06 = dtu.Receive(0xFF06);
                Assert.NotNull(ff06);
                Assert.Equal(serial, ff06.MessageBagHead.DeviceNumber);

                // the device sweep (every 5 s) sets the time of a newly registered device
                DTUMessageBag ff83 = dtu.Receive(0xFF83, 8000);
                Assert.NotNull(ff83);
                Assert.Equal(serial, ff83.MessageBagHead.DeviceNumber);
                Assert.InRange((DateTime)ff83.MessageData[0], DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void RegistrationSentRightAfterConnecting_IsAnswered()
        {
            for (int i = 0; i < 40; i++)
            {
                ulong serial = 0x2008151433019000UL + (ulong)i;
                using (FakeDtu dtu = new FakeDtu())
                {
                    DTUMessageBag ff04 = dtu.Register(serial);
                    Assert.True(ff04 != null, "registration " + i + " was not answered");
                }
            }
        }

        [Fact]
        public void SecondRegistrationOfASerial_ClosesTheFirstConnection_AndKeepsTheSecond()
        {
            const ulong serial = 0x2008151433010002;
            using (FakeDtu first = new FakeDtu())
            using (FakeDtu second = new FakeDtu())
            {
                Assert.NotNull(first.Register(serial));
                var firstHandler = DTUDeviceManager.Single.GetGPRSDTUDeviceInfo(serial).Value;
                Assert.NotNull(second.Register(serial));

                Assert.True(first.WaitClosed(5000));
                Thread.Sleep(300);
                var device = DTUDeviceManager.Single.GetGPRSDTUDeviceInfo(serial);
                Assert.NotNull(device.Value);
                Assert.NotSame(firstHandler, device.Value);
                second.Send(FakeDtu.NewBag(0xFF05, serial));
                Assert.NotNull(second.Receive(0xFF06));
            }
        }

        [Fact]
        public void SilentDevice_IsDroppedBySweep()
        {
            const ulong serial = 0x2008151433010003;
            using (FakeDtu dtu = new FakeDtu())
            {
                Assert.NotNull(dtu.Register(serial));
                DTUClientHandler handler = DTUDeviceManager.Single.GetGPRSDTUDeviceInfo(serial).Value;
                // last activity 61 s ago: the sweep's 60 s rule applies without waiting a minute
                typeof(DTUClientHandler).GetField("ActiveLastTime", BindingFlags.Instance | BindingFlags.NonPublic)
                    .SetValue(handler, Environment.TickCount - 61000);

                Assert.True(dtu.WaitClosed(8000));
                Thread.Sleep(300);
                Assert.Null(DTUDeviceManager.Single.GetGPRSDTUDeviceInfo(serial).Value);
            }
        }

        [Theory]
        [InlineData(0)]   // first byte of the head mark
        [InlineData(-1)]  // last byte of the CRC
        public void FrameWithBadHeadOrCheckCode_ClosesTheConnection(int byteIndex)
        {
            const ulong serial = 0x2008151433010004;
            using (FakeDtu dtu = new FakeDtu())
            {
                byte[] frame = FakeDtu.NewBag(0xFF03, serial, FakeDtu.DeviceInfo(serial)).ToBytes();
                frame[byteIndex < 0 ? frame.Length + byteIndex : byteIndex] ^= 0xFF;
                dtu.Send(frame);

                Assert.True(dtu.WaitClosed(5000));
                Assert.Null(DTUDeviceManager.Single.GetGPRSDTUDeviceInfo(serial).Value);
            }
        }
    }
}
