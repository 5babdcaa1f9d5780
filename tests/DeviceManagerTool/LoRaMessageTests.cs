using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WelneTro.Communication.CheckCodeAlgorithm;
using WelneTro.DeviceManagerTool.LoRa.Message;
using Xunit;

namespace Tests.DeviceManagerTool
{
    /// <summary>
    /// LoRa gateway frames (LoRaCommunication): requests are head 6C 48, Id, command, body and a
    /// CRC16AC over Id..body; replies are cut by FromBytes by their command's length rule.
    /// </summary>
    public class LoRaMessageTests
    {
        static byte[] Crc(byte[] covered)
        {
            return BitConverter.GetBytes(CheckCodeAlgorithmHelper.CRC16AC(covered));
        }

        [Fact]
        public void ReadRequest_ToBytes_LaysOutHeadIdCommandBodyAndCrc()
        {
            var msg = LoRaMessage.GetMessage(0x03);
            msg.Id = 0x01020304;
            msg.MessageData.Add(0x0010);
            msg.MessageData.Add(2);

            byte[] frame = msg.ToBytes();

            var covered = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x03, 0x00, 0x10, 0x00, 0x02 };
            var expected = new byte[] { 0x6C, 0x48 }.Concat(covered).Concat(Crc(covered)).ToArray();
            Assert.Equal(expected, frame);
        }

        [Fact]
        public void WriteRequest10_ToBytes_CountsRegistersAndBytes()
        {
            var msg = LoRaMessage.GetMessage(0x10);
            msg.Id = 1;
            msg.MessageData.Add(0x0020);
            msg.MessageData.Add(new List<int> { 0x1234, 0x0001 });

            byte[] frame = msg.ToBytes();

            var covered = new byte[] { 0x00, 0x00, 0x00, 0x01, 0x10, 0x00, 0x20, 0x00, 0x02, 0x04, 0x12, 0x34, 0x00, 0x01 };
            Assert.Equal(new byte[] { 0x6C, 0x48 }.Concat(covered).Concat(Crc(covered)).ToArray(), frame);
        }

        /// <summary>
        /// A reply as FromBytes reads it: head and fields in the reader's byte order, a 2-byte
        /// length for commands above 0x10, then the body and 2 CRC bytes.
        /// </summary>
        [Fact]
        public void DeviceInfoReplyAA_FromBytes_SplitsFrameAndParsesBody()
        {
            var body = new List<byte>();
            body.AddRange(BitConverter.GetBytes((ushort)0x0102));        // LoRa address
            body.AddRange(BitConverter.GetBytes((ushort)7));             // supplier
            var sn = new byte[20];
            Encoding.ASCII.GetBytes("SN-0001").CopyTo(sn, 0);
            body.AddRange(sn);
            body.AddRange(BitConverter.GetBytes(470));                   // frequency
            var frame = new List<byte>();
            frame.AddRange(BitConverter.GetBytes(LoRaMessage.Head));
            frame.AddRange(BitConverter.GetBytes(0x0A0B0C0Du));
            frame.Add(0xAA);
            frame.AddRange(BitConverter.GetBytes((ushort)body.Count));
            frame.AddRange(body);
            frame.AddRange(new byte[] { 0x00, 0x00 });
            frame.AddRange(new byte[] { 0x99, 0x99 });                   // start of the next frame

            LoRaMessage msg = null;
            Assert.True(LoRaMessage.FromBytes(frame.ToArray(), ref msg));

            Assert.IsType<LoRaMessageAA>(msg);
            Assert.Equal(0x0A0B0C0Du, msg.Id);
            Assert.Equal(0xAA, msg.Command);
            // LoRaCommunication removes Length + FixedLength bytes: exactly this frame.
            Assert.Equal(frame.Count - 2, msg.Length + msg.FixedLength);
            Assert.Equal(new object[] { 0x0102, 7, "SN-0001", 470 }, msg.MessageData.ToArray());
        }

        [Fact]
        public void ReadReply03_FromBytes_OneByteLengthAndRawBody()
        {
            var frame = new List<byte>();
            frame.AddRange(BitConverter.GetBytes(LoRaMessage.Head));
            frame.AddRange(BitConverter.GetBytes(5u));
            frame.Add(0x03);
            frame.Add(4);
            frame.AddRange(new byte[] { 0x00, 0x2A, 0x01, 0x00 });
            frame.AddRange(new byte[] { 0x00, 0x00 });

            LoRaMessage msg = null;
            Assert.True(LoRaMessage.FromBytes(frame.ToArray(), ref msg));
            Assert.IsType<LoRaMessage03>(msg);
            Assert.Equal(frame.Count, msg.Length + msg.FixedLength);
            Assert.Equal(new byte[] { 0x00, 0x2A, 0x01, 0x00 }, (byte[])msg.MessageData[0]);
        }

        [Fact]
        public void FromBytes_WrongHeadOrUnknownCommandFails_IncompleteFrameWaits()
        {
            LoRaMessage msg = null;
            var wrongHead = new byte[12];
            Assert.False(LoRaMessage.FromBytes(wrongHead, ref msg));
            Assert.Null(msg);

            var unknown = new List<byte>();
            unknown.AddRange(BitConverter.GetBytes(LoRaMessage.Head));
            unknown.AddRange(BitConverter.GetBytes(1u));
            unknown.Add(0x20);
            unknown.AddRange(BitConverter.GetBytes((ushort)0));
            unknown.AddRange(new byte[] { 0, 0 });
            Assert.False(LoRaMessage.FromBytes(unknown.ToArray(), ref msg));
            Assert.Null(msg);

            // A 0x03 reply announcing 8 body bytes with only 2 received: true, no message yet.
            var partial = new List<byte>();
            partial.AddRange(BitConverter.GetBytes(LoRaMessage.Head));
            partial.AddRange(BitConverter.GetBytes(1u));
            partial.Add(0x03);
            partial.Add(8);
            partial.AddRange(new byte[] { 1, 2 });
            Assert.True(LoRaMessage.FromBytes(partial.ToArray(), ref msg));
            Assert.Null(msg);
        }
    }
}
