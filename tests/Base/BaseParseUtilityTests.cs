using System;
using System.Collections.Generic;
using System.IO;
using WelneTro.DataSerialization;
using Xunit;

namespace Tests.Base
{
    public class BaseParseUtilityTests
    {
        public class Item : IMsgSerializable
        {
            public int Id;
            public string Name;

            public byte[] ToBytes()
            {
                MemoryStream stream = new MemoryStream();
                stream.WriteObject(Id);
                stream.WriteObject(Name);
                return stream.ToArray();
            }

            public void InitFromBytes(byte[] buffer, ref int position)
            {
                Id = buffer.ReadInt32(ref position);
                Name = buffer.ReadString(ref position);
            }
        }

        [Fact]
        public void ValuesWrittenToAStreamReadBackEqual()
        {
            DateTime date = new DateTime(2024, 3, 5, 14, 7, 9);
            List<Item> list = new List<Item> { new Item { Id = 1, Name = "一号" }, new Item { Id = 2, Name = "" } };
            Dictionary<int, Item> dic = new Dictionary<int, Item> { { 7, new Item { Id = 70, Name = "seven" } }, { -3, new Item { Id = 30, Name = "负三" } } };

            MemoryStream stream = new MemoryStream();
            stream.WriteObject(-123456);
            stream.WriteObject((ushort)0xA15B);
            stream.WriteObject((short)-2);
            stream.WriteObject(0x0123456789ABCDEFUL);
            stream.WriteObject(3.25d);
            stream.WriteObject(1.5f);
            stream.WriteObject((byte)0x7F);
            stream.WriteObject("中文 text");
            stream.WriteObject(BaseParseUtility.ParseIP("192.168.10.254"));
            stream.WriteObject(date);
            stream.WriteIMsgSerializableCollection<List<Item>, Item>(list);
            stream.WriteIMsgSerializableDic<Dictionary<int, Item>, int, Item>(dic);
            byte[] bytes = stream.ToArray();

            // Little-endian numbers; strings are an int32 count of UTF-16 units (NUL included),
            // the UTF-16LE text and two NUL bytes.
            Assert.Equal(new byte[] { 0xC0, 0x1D, 0xFE, 0xFF }, new ArraySegment<byte>(bytes, 0, 4));
            Assert.Equal(new byte[] { 0x5B, 0xA1 }, new ArraySegment<byte>(bytes, 4, 2));
            Assert.Equal(8, BitConverter.ToInt32(bytes, 29));
            Assert.Equal(new byte[] { 0x2D, 0x4E }, new ArraySegment<byte>(bytes, 33, 2));
            Assert.Equal(new byte[] { 0, 0 }, new ArraySegment<byte>(bytes, 33 + 14, 2));

            int position = 0;
            Assert.Equal(-123456, bytes.ReadInt32(ref position));
            Assert.Equal((ushort)0xA15B, bytes.ReadUInt16(ref position));
            Assert.Equal((short)-2, bytes.ReadInt16(ref position));
            Assert.Equal(0x0123456789ABCDEFUL, bytes.ReadUInt64(ref position));
            Assert.Equal(3.25d, bytes.ReadDouble(ref position));
            Assert.Equal(1.5f, bytes.ReadSingle(ref position));
            Assert.Equal((byte)0x7F, bytes.ReadByte(ref position));
            Assert.Equal("中文 text", bytes.ReadString(ref position));
            Assert.Equal("192.168.10.254", bytes.ReadIP(ref position));
            Assert.Equal(date, bytes.ReadDateTime(ref position));

            List<Item> listBack = bytes.ReadIMsgSerializableCollection<List<Item>, Item>(ref position);
            Assert.Equal(2, listBack.Count);
            Assert.Equal(1, listBack[0].Id);
            Assert.Equal("一号", listBack[0].Name);
            Assert.Equal(2, listBack[1].Id);
            Assert.Equal("", listBack[1].Name);

            Dictionary<int, Item> dicBack = bytes.ReadIMsgSerializableDic<Dictionary<int, Item>, int, Item>(ref position);
            Assert.Equal(2, dicBack.Count);
            Assert.Equal(70, dicBack[7].Id);
            Assert.Equal("seven", dicBack[7].Name);
            Assert.Equal(30, dicBack[-3].Id);
            Assert.Equal("负三", dicBack[-3].Name);

            Assert.Equal(bytes.Length, position);
        }

        [Fact]
        public void NullCollectionIsWrittenAsEmptyAndReadsBackEmpty()
        {
            MemoryStream stream = new MemoryStream();
            stream.WriteIMsgSerializableCollection<List<Item>, Item>(null);
            byte[] bytes = stream.ToArray();
            Assert.Equal(new byte[] { 0, 0, 0, 0 }, bytes);

            int position = 0;
            Assert.Empty(bytes.ReadIMsgSerializableCollection<List<Item>, Item>(ref position));
            Assert.Equal(4, position);
        }

        [Fact]
        public void ReadInt32PastTheEndGivesMinusOneAndDoesNotMove()
        {
            byte[] bytes = { 1, 2, 3 };
            int position = 0;
            Assert.Equal(-1, bytes.ReadInt32(ref position));
            Assert.Equal(0, position);
        }

        [Fact]
        public void UnicodeTextEndsAtTheTwoByteZeroCharacter()
        {
            byte[] bytes = { 0x41, 0, 0x42, 0, 0, 0, 0x43, 0 };
            int position = 0;
            Assert.Equal("AB", BaseParseUtility.ToString(bytes, ref position));
            Assert.Equal(6, position);
            Assert.Equal("AB", BaseParseUtility.ToString(bytes, 0, bytes.Length, true));
        }

        [Fact]
        public void ArrayFlagCombinedWithAnElementTypeReadsTheRawBytes()
        {
            byte[] bytes = { 1, 2, 3, 4 };
            int position = 0;
            Assert.Equal(new byte[] { 1, 2, 3 }, bytes.ReadVar(VARENUM.VT_ARRAY | VARENUM.VT_UI1, 3, ref position));
            Assert.Equal(3, position);
        }
    }
}
