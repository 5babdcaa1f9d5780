/*
 * Encodes and decodes the body of command FF14: a 2-byte result code and, only when that code is
 * zero, a 2-byte count followed by that many log records. Each record is a 2-byte log type, a
 * 2-byte content length, an 8-byte timestamp and the GBK content bytes, in that order. ParseBody
 * always leaves two items in the data list, the code and a log list, and the list is empty when
 * the code is not zero. BodyToBytes reads the same two items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using WelneTro.DataSerialization;
using WelneTro;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
    public class MessageBagFF14 : IDTUMessageBagParser
    {
        #region IDTUMessageBagParser 成员

        public int[] ParsingMsgIDs
        {
            get
            {
                return new int[] { DTUCommandWords.FF14 };
            }
        }

        public void BodyToBytes(Stream stream, List<object> pwMessageBagData)
        {
            // Needs both the code and the log list; with fewer items nothing is written. A
            // non-zero code is written alone.
            if (pwMessageBagData.Count > 1)
            {
                Int16 ret = (Int16)pwMessageBagData[0];
                BaseParseUtility.WriteObject(stream, ret);

                List<GPRSDTULog> logs = pwMessageBagData[1] as List<GPRSDTULog>;
                if (ret == 0x0000 && logs != null)
                {
                    BaseParseUtility.WriteObject(stream, (UInt16)logs.Count);

                    foreach (GPRSDTULog log in logs)
                    {
                        BaseParseUtility.WriteObject(stream, (Int16)log.LogType);
                        byte[] contents = Encoding.GetEncoding("GBK").GetBytes(log.LogContent);
                        // The length is written before the timestamp even though the content
                        // follows the timestamp. Example: content "OK" makes a record of 2 + 2 + 8
                        // + 2 = 14 bytes.
                        BaseParseUtility.WriteObject(stream, (UInt16)(contents.Length));
                        BaseParseUtility.WriteObject(stream, WriteDateTime(log.LogTime));
                        BaseParseUtility.WriteObject(stream, contents);
                    }
                }
                else if (ret == 0x0000)
                {
                    BaseParseUtility.WriteObject(stream, (UInt16)0);
                }
                
            }
        }

        public void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
        {
            Int16 ret = BaseParseUtility.ReadInt16(bodyByteArray, ref offSet);
            pwMessageBagData.Add(ret);
            List<GPRSDTULog> logs = new List<GPRSDTULog>();
           
            if (ret == 0x0000)
            {
                // The count is read as unsigned, so it ranges from 0 to 65535.
                int cnt = BaseParseUtility.ReadUInt16(bodyByteArray, ref offSet);

                for (int i = 0; i < cnt; i++)
                {
                    GPRSDTULog log = new GPRSDTULog()
                    {
                        LogType = BaseParseUtility.ReadInt16(bodyByteArray, ref offSet),
                    };
                    Int32 l = BaseParseUtility.ReadUInt16(bodyByteArray, ref offSet);
                    log.LogTime = ReadDateTime(bodyByteArray, ref offSet);
                    log.LogContent = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, l)).Trim().Trim('\0');
                    logs.Add(log);
                }
            }

            pwMessageBagData.Add(logs);
        }

        /// <summary>
        /// Reads 8 bytes: a 2-byte year, then one byte each for month, day, hour, minute, second
        /// and day of week. The day of week is read only to advance offSet, and the DateTime is
        /// built from the other six, so a value such as month 0 makes the constructor throw.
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
        /// Writes the same 8-byte layout that ReadDateTime reads. DayOfWeek is stored as its enum
        /// value, from Sunday 0 to Saturday 6, and the DateTime Kind is not stored.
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
