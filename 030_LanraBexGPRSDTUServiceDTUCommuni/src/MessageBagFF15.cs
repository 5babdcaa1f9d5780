/*
 * Encodes and decodes the body of command FF15 as a list of log records with no result code: a
 * 2-byte count, then for each record a 2-byte log type, a 2-byte content length, an 8-byte
 * timestamp and the GBK content bytes. The record layout and the date format match those used for
 * command FF14. BodyToBytes takes the list from the first data item, and ParseBody appends a newly
 * read list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WelneTro.DataSerialization;
using WelneTro;
using System.IO;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
    public class MessageBagFF15 : IDTUMessageBagParser
    {
        #region IDTUMessageBagParser 成员

        public int[] ParsingMsgIDs
        {
            get 
            {
                return new int[] { DTUCommandWords.FF15 };
            }
        }

        public void BodyToBytes(Stream stream, List<object> pwMessageBagData)
        {
            // An empty data list writes nothing at all, while a first item that is not a
            // List<GPRSDTULog> writes only a count of 0.
            if (pwMessageBagData.Count > 0)
            {
                List<GPRSDTULog> logs = pwMessageBagData[0] as List<GPRSDTULog>;

                if (logs == null)
                {
                    BaseParseUtility.WriteObject(stream, (UInt16)0);
                    return;
                }

                // The count is cast to UInt16, so only its low 16 bits are written.
                BaseParseUtility.WriteObject(stream, (UInt16)logs.Count);

                foreach (GPRSDTULog log in logs)
                {
                    BaseParseUtility.WriteObject(stream, (Int16)log.LogType);
                    byte[] contents = Encoding.GetEncoding("GBK").GetBytes(log.LogContent);
                    BaseParseUtility.WriteObject(stream, (UInt16)(contents.Length));
                    BaseParseUtility.WriteObject(stream, WriteDateTime(log.LogTime));
                    BaseParseUtility.WriteObject(stream, contents);
                }
            }
        }

        public void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
        {


            // With a count of 0 the loop is skipped and an empty list is still appended.
            UInt16 cnt = BaseParseUtility.ReadUInt16(bodyByteArray, ref offSet);

            List<GPRSDTULog> logs = new List<GPRSDTULog>();
        

            for (int i = 0; i < cnt; i++)
            {
                GPRSDTULog log = new GPRSDTULog()
                {
                    LogType = BaseParseUtility.ReadInt16(bodyByteArray,ref offSet),
                };
                // The content length is read before the timestamp, matching the write order, and
                // then l bytes are read as the content.
                Int32 l = BaseParseUtility.ReadUInt16(bodyByteArray, ref offSet);
                log.LogTime = ReadDateTime(bodyByteArray, ref offSet);
                log.LogContent = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, l)).Trim().Trim('\0');
                logs.Add(log);
            }


            pwMessageBagData.Add(logs);
            
        }

        /// <summary>
        /// Reads the 8-byte timestamp: a 2-byte year and six single bytes. The day of week is
        /// discarded, and an invalid month or day makes the DateTime constructor throw.
        /// </summary>
        private DateTime ReadDateTime(byte[] data, ref int offSet)
        {
            Int32 year = BaseParseUtility.ReadUInt16(data, ref offSet);
            Int32 month = BaseParseUtility.ReadByte(data, ref offSet);
            Int32 dayofMonth = BaseParseUtility.ReadByte(data, ref offSet);
            Int32 hour = BaseParseUtility.ReadByte(data, ref offSet);
            Int32 minute = BaseParseUtility.ReadByte(data, ref offSet);
            Int32 seconds = BaseParseUtility.ReadByte(data, ref offSet);
            Int32 dayofWeek = BaseParseUtility.ReadByte(data, ref offSet);

            return new DateTime(year, month, dayofMonth, hour, minute, seconds);
        }

        /// <summary>
        /// Mirrors ReadDateTime: 8 bytes, with DayOfWeek stored as its enum value from Sunday 0 to
        /// Saturday 6.
        /// </summary>
        private byte[] WriteDateTime(DateTime time)
        {
            MemoryStream stream = new MemoryStream();

            BaseParseUtility.WriteObject(stream, (UInt16)time.Year);
            BaseParseUtility.WriteObject(stream, (byte)time.Month);
            BaseParseUtility.WriteObject(stream, (byte)time.Day);
            BaseParseUtility.WriteObject(stream, (byte)time.Hour);
            BaseParseUtility.WriteObject(stream, (byte)time.Minute);
            BaseParseUtility.WriteObject(stream, (byte)time.Second);
            BaseParseUtility.WriteObject(stream, (byte)time.DayOfWeek);

            byte[] result = stream.ToArray();
            stream.Dispose();
            stream = null;
            return result;
        } 
        #endregion
    }
}
