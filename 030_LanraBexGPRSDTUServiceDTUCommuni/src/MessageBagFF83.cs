/*
 * Writes and reads the body for ID DTUM_0x0000FF83 as a 7-byte date and time: a two-byte year,
 * then one byte each for month, day, hour, minute and second. MessageData holds a single DateTime.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
    /// <summary>
    /// 设置DTU时间 命令 (心跳包)
    /// </summary>
    public class MessageBagFF83 : IDTUMessageBagParser
    {
        /// <summary>
        /// 解析的消息ID
        /// </summary>
        public int[] ParsingMsgIDs
        {
            get
            {
                return new[] { DTUMessageID.DTUM_0x0000FF83 };
            }
        }

        /// <summary>
        /// 把消息体对像的数据转成字节数组，并输出到指定的流对像中
        /// (不包括消息头和校验码)
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="pwMessageBagData"></param>
        public void BodyToBytes(Stream stream, List<object> pwMessageBagData)
        {
            if (pwMessageBagData == null || pwMessageBagData.Count == 0)
            {
                return;
            }

            // Element 0 must be a boxed DateTime. Its milliseconds and its DateTime kind are not
            // written.
            DateTime dt = (DateTime)pwMessageBagData[0];
            // The year takes two bytes and the other five fields one byte each, 2 + 5 = 7 bytes in
            // all.
            BaseParseUtility.WriteObject(stream, (ushort)dt.Year);
            BaseParseUtility.WriteObject(stream, (byte)dt.Month);
            BaseParseUtility.WriteObject(stream, (byte)dt.Day);
            BaseParseUtility.WriteObject(stream, (byte)dt.Hour);
            BaseParseUtility.WriteObject(stream, (byte)dt.Minute);
            BaseParseUtility.WriteObject(stream, (byte)dt.Second);
        }

        /// <summary>
        /// 把消息体的字节流转成成消息实体数据
        /// (不包括消息头和校验码)
        /// </summary>
        /// <param name="pwMessageBagData"></param>
        /// <param name="bodyByteArray"></param>
        public void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
        {
            int Year = BaseParseUtility.ReadUInt16(bodyByteArray, ref offSet);
            int Month = BaseParseUtility.ReadByte(bodyByteArray, ref offSet);
            int Day = BaseParseUtility.ReadByte(bodyByteArray, ref offSet);
            int Hour = BaseParseUtility.ReadByte(bodyByteArray, ref offSet);
            int Minute = BaseParseUtility.ReadByte(bodyByteArray, ref offSet);
            int Second = BaseParseUtility.ReadByte(bodyByteArray, ref offSet);
            // Fields that do not form a valid date, such as month 0, make the constructor throw
            // ArgumentOutOfRangeException, and DTUTcpClient.ParseMessageBag turns that into
            // ResultCode UnvalidMsg.
            DateTime dt = new DateTime(Year, Month, Day, Hour, Minute, Second);
            pwMessageBagData.Add(dt);
        }
    }
}
