using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using LanraBex.GPRSDTUService.Windows;
using WelneTro.Communication.CheckCodeAlgorithm;
using Xunit;

namespace Tests.GPRSDTU
{
    [Collection("GPRSDTU")]
    public class UpgradeHttpTests
    {
        /// <summary>
        /// A firmware file as the checks in UpDataBinHelper want it: program + its CRC16, XOR 0x69, then a 64-byte
        /// tail holding the controller type at 13 and the CRC16 of everything before its last 2 bytes.
        /// </summary>
        private static byte[] MakeFirmware(int programLength, int controllerType)
        {
            byte[] program = new byte[programLength];
            new Random(5).NextBytes(program);
            byte[] whole = new byte[programLength + 2 + 64];
            Array.Copy(program, whole, programLength);
            Array.Copy(BitConverter.GetBytes(CheckCodeAlgorithmHelper.CalCRC16(program)), 0, whole, programLength, 2);
            for (int i = 0; i < programLength + 2; i++)
            {
                whole[i] ^= 0x69;
            }
            Array.Copy(BitConverter.GetBytes(controllerType), 0, whole, programLength + 2 + 13, 4);
            byte[] head = new byte[whole.Length - 2];
            Array.Copy(whole, head, head.Length);
            Array.Copy(BitConverter.GetBytes(CheckCodeAlgorithmHelper.CalCRC16(head)), 0, whole, whole.Length - 2, 2);
            return whole;
        }

        private static byte[] Get(string path)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + GprsDtuService.HttpPort + path);
            request.Timeout = 5000;
            request.ReadWriteTimeout = 5000;
            using (WebResponse response = request.GetResponse())
            using (MemoryStream body = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(body);
                return body.ToArray();
            }
        }

        /// <summary>Sends the request line as it is (no client-side path clean-up) and returns the body.</summary>
        private static string RawGet(string rawPath)
        {
            using (TcpClient client = new TcpClient(GprsDtuService.IP, GprsDtuService.HttpPort))
            {
                client.ReceiveTimeout = 5000;
                NetworkStream stream = client.GetStream();
                byte[] request = Encoding.ASCII.GetBytes("GET " + rawPath + " HTTP/1.1\r\nHost: 127.0.0.1\r\nConnection: close\r\n\r\n");
                stream.Write(request, 0, request.Length);
                string response = new StreamReader(stream, Encoding.ASCII).ReadToEnd();
                int bodyStart = response.IndexOf("\r\n\r\n");
                return bodyStart < 0 ? response : response.Substring(bodyStart + 4);
            }
        }

        [Fact]
        public void ServesTheFirmwareFile_AndItsVerifyBlob()
        {
            string folder = SettingManager.Single.GetSettingInfo().UpgradeFilePath;
            Directory.CreateDirectory(folder);
            byte[] firmware = MakeFirmware(5000, 0x599);
            File.WriteAllBytes(Path.Combine(folder, "fw_test.bin"), firmware);

            Assert.Equal(firmware, Get("/fw_test.bin.bin"));

            byte[] verify = Get("/fw_test.bin.verify");
            int totalLength = firmware.Length - 64;
            int blockCount = (totalLength + 4095) / 4096;
            Assert.Equal(2 + 2 + 4 + 4 + 4 + 4 + blockCount * 8, verify.Length);
            byte[] body = new byte[verify.Length - 2];
            Array.Copy(verify, 2, body, 0, body.Length);
            Assert.Equal(CheckCodeAlgorithmHelper.CalCRC16(body), BitConverter.ToUInt16(verify, 0));
            Assert.Equal(totalLength, BitConverter.ToInt32(verify, 8));
            Assert.Equal(blockCount, BitConverter.ToInt32(verify, 12));
            Assert.Equal(0x599, BitConverter.ToInt32(verify, 16));
            byte[] lastBlock = new byte[totalLength - 4096];
            Array.Copy(firmware, 4096, lastBlock, 0, lastBlock.Length);
            Assert.Equal(4096, BitConverter.ToInt32(verify, 20 + 8));
            Assert.Equal((short)lastBlock.Length, BitConverter.ToInt16(verify, 20 + 8 + 4));
            Assert.Equal(CheckCodeAlgorithmHelper.CalCRC16(lastBlock), BitConverter.ToUInt16(verify, 20 + 8 + 6));
        }

        [Fact]
        public void AFileShorterThanItsTrailer_DoesNotEndTheServer()
        {
            string folder = SettingManager.Single.GetSettingInfo().UpgradeFilePath;
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "short_fw.bin"), new byte[10]);
            byte[] firmware = MakeFirmware(100, 0x599);
            File.WriteAllBytes(Path.Combine(folder, "good_fw.bin"), firmware);

            Assert.Empty(RawGet("/short_fw.bin.verify"));
            Assert.Equal(firmware, Get("/good_fw.bin.bin"));
        }

        [Fact]
        public void RefusesAFileOutsideTheUpgradeFolder()
        {
            string folder = SettingManager.Single.GetSettingInfo().UpgradeFilePath;
            Directory.CreateDirectory(folder);
            string outside = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar)), "secret_fw.bin");
            File.WriteAllText(outside, "SECRET");

            Assert.DoesNotContain("SECRET", RawGet("/..\\secret_fw.bin.bin"));
            Assert.Empty(Get("/missing_fw.bin.bin"));
            Assert.Empty(Get("/missing_fw.bin.verify"));
        }
    }
}
