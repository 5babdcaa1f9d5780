using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LanraBex.GPRSDTUService.DTUCommunication;
using LanraBex.GPRSDTUService.Processing;
using LanraBex.GPRSDTUService.WSCommunication;
using LanraBex.GPRSDTUService.Windows;
using WelneTro;
using Xunit;

namespace Tests.GPRSDTU
{
    [Collection("GPRSDTU")]
    public class WSToolTests
    {
        [Fact]
        public void Tool_ListsTheOnlineDevices()
        {
            const ulong serial = 0x2008151433010020;
            using (FakeDtu dtu = new FakeDtu())
            using (FakeTool tool = new FakeTool())
            {
                Assert.NotNull(dtu.Register(serial));

                WSMessageBag response = tool.Request((int)WS_MSG_ID.DTU_ONLINE_REQ);
                Assert.NotNull(response);
                Assert.Equal((int)WS_MSG_ID.DTU_ONLINE_RES, response.MessageBagHead.MsgID);
                Assert.True(response.MessageBagHead.IsSucceeded);
                GPRSDTUDeviceInfo device = response.MessageData.OfType<GPRSDTUDeviceInfo>().Single(d => d.DeviceSerialNumber == serial);
                Assert.Equal("测试DTU", device.DeviceName);
                Assert.Equal("860000000000001", device.IMEI);
                Assert.Equal(0x0102, device.Version);
            }
        }

        [Fact]
        public void Tool_SetsTheSerialToPortMapping_AndReadsItBack()
        {
            using (FakeTool tool = new FakeTool())
            {
                int port1 = GprsDtuService.VcomPort4, port2 = GprsDtuService.VcomPort5;
                Dictionary<ulong, int> mapping = new Dictionary<ulong, int> { { 0x2008151433010021, port1 }, { 0x2008151433010022, port2 } };
                WSMessageBag setResponse = tool.Request((int)WS_MSG_ID.DTU_SET_MAPPING_REQ, mapping);
                Assert.NotNull(setResponse);
                Assert.True(setResponse.MessageBagHead.IsSucceeded);

                // the same port given to another serial moves to it
                setResponse = tool.Request((int)WS_MSG_ID.DTU_SET_MAPPING_REQ, new Dictionary<ulong, int> { { 0x2008151433010023, port2 } });
                Assert.True(setResponse.MessageBagHead.IsSucceeded);

                WSMessageBag response = tool.Request((int)WS_MSG_ID.DTU_MAPPING_REQ);
                Assert.True(response.MessageBagHead.IsSucceeded);
                Dictionary<ulong, int> read = (Dictionary<ulong, int>)response.MessageData[0];
                Assert.Equal(port1, read[0x2008151433010021]);
                Assert.Equal(port2, read[0x2008151433010023]);
                Assert.False(read.ContainsKey(0x2008151433010022));
                Assert.Contains("SerialNumber=\"" + 0x2008151433010023 + "\" Port=\"" + port2 + "\"",
                    File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "DTUMappingConfig.xml")));
            }
        }

        [Fact]
        public void Tool_MappingSaved_OpensItsVirtualComPortWithoutARestart()
        {
            const ulong serial = 0x2008151433010028;
            int port = GprsDtuService.VcomPort3;
            using (FakeDtu dtu = new FakeDtu())
            using (FakeTool tool = new FakeTool())
            using (System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient())
            {
                Assert.NotNull(dtu.Register(serial));
                Assert.True(tool.Request((int)WS_MSG_ID.DTU_SET_MAPPING_REQ, new Dictionary<ulong, int> { { serial, port } }).MessageBagHead.IsSucceeded);

                client.Connect(GprsDtuService.IP, port);
                DTUMessageBag comOn = dtu.Receive(DTUMessageFuncCode.DTU_COM_On);
                Assert.NotNull(comOn);
                Assert.Equal(serial, comOn.MessageBagHead.DeviceNumber);
            }
        }

        [Fact]
        public void Tool_UpgradeCommand_GetsTheDtusAnswer()
        {
            const ulong serial = 0x2008151433010029;
            using (FakeDtu dtu = new FakeDtu())
            using (FakeTool tool = new FakeTool())
            {
                Assert.NotNull(dtu.Register(serial));
                // the frame 032's UpgradeCommand sends: upgrade server, port, file, upgrade type
                byte[] upgrade = FakeDtu.NewBag(DTUMessageID.DTUM_0x0000FF89, serial, GprsDtuService.IP, GprsDtuService.HttpPort, "dtu_v2.bin", 1).ToBytes();

                WSMessageBag response = null;
                System.Threading.Thread toolThread = new System.Threading.Thread(() => response = tool.Request((int)WS_MSG_ID.DTU_DATA_REQ, serial, upgrade));
                toolThread.Start();

                DTUMessageBag relayed = dtu.Receive(DTUMessageID.DTUM_0x0000FF89);
                Assert.NotNull(relayed);
                Assert.Equal("dtu_v2.bin", relayed.MessageData[2]);
                dtu.Send(FakeDtu.NewBag(DTUMessageID.DTUM_0x0000FF8A, serial, (byte)0));

                Assert.True(toolThread.Join(15000));
                Assert.True(response.MessageBagHead.IsSucceeded);
                DTUMessageBag answer = DTUMessageBag.ParseFromBytes((byte[])response.MessageData[1]);
                Assert.Equal(DTUMessageID.DTUM_0x0000FF8A, answer.MessageBagHead.MsgID);
                Assert.Equal(0, Convert.ToInt32(answer.MessageData[0]));
            }
        }

        [Fact]
        public void Tool_ReadsADevicesLog()
        {
            const ulong serial = 0x2008151433010024;
            DateTime time = DateTime.Now.AddMinutes(-5);
            time = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second);
            string content = "Gprs睡眠事件 " + Guid.NewGuid().ToString("N");
            DeviceLogManager.Single.Save(serial, new List<GPRSDTULog> { new GPRSDTULog { LogType = 5, LogTime = time, LogContent = content } });

            using (FakeTool tool = new FakeTool())
            {
                WSMessageBag response = tool.Request((int)WS_MSG_ID.DTU_LOG_REQ, serial, time.AddSeconds(-1), time.AddSeconds(1));
                Assert.True(response.MessageBagHead.IsSucceeded);
                GPRSDTULog log = Assert.Single((List<GPRSDTULog>)response.MessageData[0]);
                Assert.Equal(5, log.LogType);
                Assert.Equal(time, log.LogTime);
                Assert.Equal(content, log.LogContent);
            }
        }

        [Fact]
        public void Tool_RelaysACommandToADtu_AndGetsItsAnswer()
        {
            const ulong serial = 0x2008151433010025;
            using (FakeDtu dtu = new FakeDtu())
            using (FakeTool tool = new FakeTool())
            {
                Assert.NotNull(dtu.Register(serial));
                byte[] query = FakeDtu.NewBag(0xFF09, serial).ToBytes();

                WSMessageBag response = null;
                System.Threading.Thread toolThread = new System.Threading.Thread(() => response = tool.Request((int)WS_MSG_ID.DTU_DATA_REQ, serial, query));
                toolThread.Start();

                DTUMessageBag relayed = dtu.Receive(0xFF09);
                Assert.NotNull(relayed);
                Assert.Equal(serial, relayed.MessageBagHead.DeviceNumber);
                DateTime now = new DateTime(2026, 12, 13, 18, 30, 5);
                dtu.Send(FakeDtu.NewBag(0xFF0A, serial, 1, 2, 3, 4, "CMNET", 12.5f, 0.25f, now));

                Assert.True(toolThread.Join(15000));
                Assert.NotNull(response);
                Assert.Equal((int)WS_MSG_ID.DTU_DATA_RES, response.MessageBagHead.MsgID);
                Assert.True(response.MessageBagHead.IsSucceeded);
                Assert.Equal(serial, response.MessageData[0]);
                DTUMessageBag answer = DTUMessageBag.ParseFromBytes((byte[])response.MessageData[1]);
                Assert.Equal(0xFF0A, answer.MessageBagHead.MsgID);
                Assert.Equal("CMNET", answer.MessageData[4]);
                Assert.Equal(now, answer.MessageData[7]);
            }
        }

        [Fact]
        public void Tool_CommandForAnOfflineDtu_IsAnsweredNotFound()
        {
            const ulong serial = 0x2008151433010026;
            using (FakeTool tool = new FakeTool())
            {
                WSMessageBag response = tool.Request((int)WS_MSG_ID.DTU_DATA_REQ, serial, FakeDtu.NewBag(0xFF09, serial).ToBytes());
                Assert.NotNull(response);
                Assert.Equal(WSResultCode.NotFoundDTUOnline, response.MessageBagHead.ResultCode);
                Assert.False(response.MessageBagHead.IsSucceeded);
            }
        }

        [Fact]
        public void Tool_CommandThatIsNotADtuFrame_IsAnsweredWithAnError()
        {
            const ulong serial = 0x2008151433010027;
            using (FakeDtu dtu = new FakeDtu())
            using (FakeTool tool = new FakeTool())
            {
                Assert.NotNull(dtu.Register(serial));
                byte[] frame = FakeDtu.NewBag(0xFF09, serial).ToBytes();
                frame[0] ^= 0xFF;
                WSMessageBag response = tool.Request((int)WS_MSG_ID.DTU_DATA_REQ, serial, frame);
                Assert.NotNull(response);
                Assert.Equal(WSResultCode.WriteDTUMappingError, response.MessageBagHead.ResultCode);
            }
        }

        [Fact]
        public void Tool_ListsTheUpgradeFiles()
        {
            string folder = SettingManager.Single.GetSettingInfo().UpgradeFilePath;
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "dtu_v2.bin"), new byte[] { 1 });
            File.WriteAllText(Path.Combine(folder, "readme.txt"), "x");

            using (FakeTool tool = new FakeTool())
            {
                WSMessageBag response = tool.Request((int)WS_MSG_ID.UPGRADE_DTU_FILES_REQ);
                Assert.True(response.MessageBagHead.IsSucceeded);
                List<string> names = (List<string>)response.MessageData[0];
                Assert.Contains("dtu_v2.bin", names);
                Assert.DoesNotContain("readme.txt", names);
            }
        }
    }
}
