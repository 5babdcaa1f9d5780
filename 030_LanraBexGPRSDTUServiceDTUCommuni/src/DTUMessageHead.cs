/*
 * Builds and reads the fixed 16-byte frame header for DTU messages: a 4-byte start marker, an
 * 8-byte device number, a 2-byte command word and a 2-byte body length, written and read in that
 * order through BaseParseUtility. ToBytes serializes a header whose MsgID and BodyLength come from
 * the base class. ParseHead does the reverse and returns null, logging the reason, when the bytes
 * are null, too short or begin with the wrong marker.
 */
using System;
using System.Linq;
using System.Windows;
using WelneTro;
using DataSerialization = WelneTro.DataSerialization;
using IO = System.IO;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
    public class DTUMessageHead : WelneTro.Communication.MessageBagHead
    {
        /// <summary>
        /// Start marker. ParseHead rejects any header whose first four bytes do not read back as
        /// this value.
        /// </summary>
        public const UInt32 FIX_HEAD = 0xA15B5E79;
        /// <summary>
        /// Equals 4 + 8 + 2 + 2, the sizes of the four fields that ToBytes writes and ParseHead
        /// reads.
        /// </summary>
        public const int MSG_HEAD_LENGTH = 16;
        /// <summary>
        /// A complete frame is the 16-byte header, then the body, then these 2 check-code bytes.
        /// </summary>
        public const int CHECK_CODE_LENGTH = 2;
        public UInt64 DeviceNumber
        {
            get
            {
                return m_DeviceNumber;
            }
            set
            {
                m_DeviceNumber = value;
            }
        }
        public DTUResultCode ResultCode
        {
            get
            {
                return m_ResultCode;
            }
            set
            {
                m_ResultCode = value;
            }
        }
        private UInt64 m_DeviceNumber;
        private DTUResultCode m_ResultCode;

        public DTUMessageHead(int messageID)
            : base(messageID)
        { }

        /// <summary>
        /// Reports the header length, 16, to the base class.
        /// </summary>
        public override int BodyLengthOffSet
        {
            get { return MSG_HEAD_LENGTH; }
        }

        public override byte[] ToBytes()
        {
            byte[] bytes = null;

            IO::MemoryStream stream = new IO::MemoryStream();

            DataSerialization.BaseParseUtility.WriteObject(stream, FIX_HEAD);         //开始标志
            DataSerialization.BaseParseUtility.WriteObject(stream, this.DeviceNumber);                   //设备编号
            // MsgID and BodyLength are cast to UInt16, so only their low 16 bits reach the wire; a
            // body length of 70000 would be written as 4464.
            DataSerialization.BaseParseUtility.WriteObject(stream, (UInt16)this.MsgID);                //命令字
            DataSerialization.BaseParseUtility.WriteObject(stream, (UInt16)this.BodyLength);                //包体长度


            bytes = stream.ToArray();
            stream.Dispose();
            stream = null;

            return bytes;
        }

        /// <summary>
        /// Any array of at least 16 bytes is accepted and only its first 16 are read, so a whole
        /// frame can be passed in. ResultCode is left at its default.
        /// </summary>
        public static DTUMessageHead ParseHead(byte[] bytes)
        {
            DTUMessageHead head = null;

            if (bytes != null)
            {
                if (bytes.Length >= MSG_HEAD_LENGTH)
                {
                    int offSet = 0;

                    UInt32 fixHead = DataSerialization.BaseParseUtility.ReadUInt32(bytes, ref offSet);

                    if (fixHead == FIX_HEAD)
                    {
                        UInt64 deviceNumber = DataSerialization.BaseParseUtility.ReadUInt64(bytes, ref offSet);
                        UInt16 commadID = DataSerialization.BaseParseUtility.ReadUInt16(bytes, ref offSet);
                        UInt16 bodyLength = DataSerialization.BaseParseUtility.ReadUInt16(bytes, ref offSet);

                        head = new DTUMessageHead(commadID);
                        head.DeviceNumber = deviceNumber;
                        head.BodyLength = bodyLength;
                    }
                    else
                    {
                        TestHelper.OutputMsg(
                            string.Format("消息协议头不正确, 收到的协议头: {0} 实际协议头：{1} 数据：{2}", 
                                fixHead, FIX_HEAD, BitConverter.ToString(bytes)), true);
                    }
                }
                else
                {
                    TestHelper.OutputMsg(
                        string.Format("消息头组包里数据字节长度不等于消息头固有长度, 数据长度: {0}; 消息头固有长度: {1}",
                        bytes.Length, MSG_HEAD_LENGTH), true);
                }
            }
            else
            {
                TestHelper.OutputMsg("消息头组包里数据字节为空", true);
            }

            return head;
        }

        /// <summary>
        /// Always true, whatever ResultCode holds.
        /// </summary>
        public override bool IsSucceeded
        {
            get { return true; }
        }
    }
}
