using System;
using System.Collections.Generic;
using System.Linq;
using LanraBex.Message;
using Xunit;

namespace Tests.Message
{
    [Collection("Message")]
    public class SerializerManagerTests
    {
        /// <summary>
        /// The command IDs of 016's 55 serializers, as their file names give them.
        /// </summary>
        private static readonly int[] s_SerializerCommandIDs =
        {
            0x0001, 0x0002, 0x0003, 0x0004, 0x0005, 0x0006, 0x0007, 0x0008, 0x0009, 0x000B, 0x000C,
            0x10001, 0x10002, 0x10003, 0x10004, 0x10005, 0x10006, 0x1F001,
            0x20001, 0x20002, 0x20003, 0x20004, 0x20005,
            0x2F001, 0x2F002, 0x2F003, 0x2F004, 0x2F005, 0x2F006,
            0x30001, 0x30002, 0x30003, 0x30004, 0x30005, 0x30006,
            0x40001, 0x40002, 0x40003, 0x40004, 0x40005, 0x40006, 0x40007,
            0x50001, 0x50002, 0x50003, 0x50004,
            0x60001, 0x60002, 0x60003, 0x60004,
            0xF001, 0xF002, 0xF003, 0xF004, 0xF005,
        };

        private static LanraBexMessageBag NetworkStateBag(int first, int second)
        {
            // 0x10003: two Int32 values, then (network code, (MAC, channel)) entries; written and
            // read back by the same serializer.
            LanraBexMessageBag bag = new LanraBexMessageBag(0x10003);
            bag.MessageData.Add(first);
            bag.MessageData.Add(second);
            bag.MessageData.Add(new KeyValuePair<int, KeyValuePair<string, int>>(7, new KeyValuePair<string, int>("0A.1B.2C.3D.4E.5F", 3)));
            bag.MessageData.Add(new KeyValuePair<int, KeyValuePair<string, int>>(-2, new KeyValuePair<string, int>("00.00.00.00.00.FF", 300)));
            return bag;
        }

        private static List<LanraBexMessageBag> Receive(IEnumerable<byte[]> chunks)
        {
            List<LanraBexMessageBag> received = new List<LanraBexMessageBag>();
            LanraBexServerTcpCommunication communication = new LanraBexServerTcpCommunication();
            communication.MessageBagReceived += (sender, e) => received.Add(e.MessageBag);
            foreach (byte[] chunk in chunks)
            {
                communication.ComposeMessageBag(chunk);
            }
            return received;
        }

        [Fact]
        public void EverySerializerRegistersFromMessageConfig()
        {
            Assert.Equal(55, s_SerializerCommandIDs.Distinct().Count());
            byte[] zeros = new byte[4096];
            foreach (int cmdID in s_SerializerCommandIDs)
            {
                MessageHead head = new MessageHead { CommandID = cmdID, ErrorCode = ResponseResult.Success };
                Assert.True(SerializerManager.Singleton.ParseBody(head, zeros) != null, "no serializer for 0x" + cmdID.ToString("X"));
            }
            Assert.Null(SerializerManager.Singleton.ParseBody(new MessageHead { CommandID = 0x7FFF }, zeros));
        }

        [Fact]
        public void BagSerializedInChunksIsReassembledAndParsedBackEqual()
        {
            LanraBexMessageBag sent = NetworkStateBag(1, 42);
            sent.Head.OrderID = 513;
            byte[] bytes = SerializerManager.Singleton.ToBytes(sent);
            Assert.Equal(MessageHead.HeadLength + sent.Head.DataLength + 4, bytes.Length);

            // split inside the head, across head and body, and inside the body
            List<LanraBexMessageBag> received = Receive(new[]
            {
                bytes.Take(5).ToArray(),
                bytes.Skip(5).Take(MessageHead.HeadLength + 3 - 5).ToArray(),
                bytes.Skip(MessageHead.HeadLength + 3).Take(11).ToArray(),
                bytes.Skip(MessageHead.HeadLength + 14).ToArray(),
            });

            LanraBexMessageBag bag = Assert.Single(received);
            Assert.Equal(0x10003, bag.CmdID);
            Assert.Equal((ushort)513, bag.Head.OrderID);
            Assert.Equal(sent.Head.DataLength, bag.Head.DataLength);
            Assert.Equal(ResponseResult.Success, bag.Head.ErrorCode);
            Assert.Equal(sent.MessageData, bag.MessageData);
        }

        [Fact]
        public void FrameWithBadCheckSumIsRefusedAndTheNextFrameStillParses()
        {
            byte[] bad = SerializerManager.Singleton.ToBytes(NetworkStateBag(1, 1));
            bad[bad.Length - 4]++;
            byte[] good = SerializerManager.Singleton.ToBytes(NetworkStateBag(2, 2));

            List<LanraBexMessageBag> received = Receive(new[] { bad, good });

            LanraBexMessageBag bag = Assert.Single(received);
            Assert.Equal(2, bag.MessageData[0]);
        }

        [Fact]
        public void FrameWithEmptyBodyAndNoCheckCodeIsDeliveredAndTheNextFrameStillParses()
        {
            // 4-byte head holding the body length, no check code.
            var packager = new LanraBex.Message.MessagePackaging.MessagePackager<int[]>(4);
            packager.HeadChecker = head => new[] { BitConverter.ToInt32(head, 0) };
            packager.BodyLengthParser = head => head[0];
            List<int> bodyLengths = new List<int>();
            packager.PackageSucceeded += (s, e) => bodyLengths.Add(e.MessageHead[0]);

            packager.PackageMessage(BitConverter.GetBytes(0));
            packager.PackageMessage(BitConverter.GetBytes(2).Concat(new byte[] { 7, 8 }).ToArray());

            Assert.Equal(new[] { 0, 2 }, bodyLengths);
        }

        [Fact]
        public void DateTimeWrittenWithWriteObjectReadsBackWithReadDateTime()
        {
            DateTime time = new DateTime(2024, 5, 17, 13, 45, 30, 250);
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            stream.WriteObject(time);
            stream.WriteObject(77);
            byte[] bytes = stream.ToArray();

            int position = 0;
            Assert.Equal(time, bytes.ReadDateTime(ref position));
            Assert.Equal(77, bytes.ReadInt32(ref position));
        }

        [Fact]
        public void ArrayFlagCombinedWithAnElementTypeReadsTheRawBytes()
        {
            byte[] bytes = { 1, 2, 3, 4 };
            int position = 0;
            Assert.Equal(new byte[] { 1, 2, 3 }, bytes.ReadVar(System.Runtime.InteropServices.VarEnum.VT_ARRAY | System.Runtime.InteropServices.VarEnum.VT_UI1, 3, ref position));
            Assert.Equal(3, position);
        }
    }
}
