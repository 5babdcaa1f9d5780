/*
 * Encodes and decodes log records for response ID 65536 | 5 as an int count followed by that many
 * records. Each record is a DateTime, an int type and a string. The records travel as a
 * List<GPRSDTULog> in message list item 0. ParseBody always appends exactly one list, possibly
 * empty, at that index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelneTro;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.WSCommunication
{
    public class MessageBag1005 : IWSMessageBagParser
    {
        public int[] ParsingMsgIDs
        {
            get
            {
                return new int[] { WSMessageID.WSM_0x00001005 };
            }
        }

        public void BodyToBytes(Stream stream, List<object> pwMessageBagData)
        {
            if (pwMessageBagData.Count > 0)
            {
                List<GPRSDTULog> gPRSDTULogList = pwMessageBagData[0] as List<GPRSDTULog>;
                // A null or empty log list, or an item 0 of another type, writes a count of 0. An
                // empty message list writes no bytes.
                if (gPRSDTULogList != null && gPRSDTULogList.Count > 0)
                {
                    BaseParseUtility.WriteObject(stream, gPRSDTULogList.Count);
                    foreach (GPRSDTULog gPRSDTULog in gPRSDTULogList)
                    {
                        // Field order must match the reads in ParseBody: time, then type, then
                        // content.
                        BaseParseUtility.WriteObject(stream, gPRSDTULog.LogTime);
                        BaseParseUtility.WriteObject(stream, gPRSDTULog.LogType);
                        BaseParseUtility.WriteObject(stream, gPRSDTULog.LogContent);
                    }
                }
                else
                {
                    BaseParseUtility.WriteObject(stream, 0);
                }
            }
        }

        public void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
        {
            List<GPRSDTULog> gPRSDTULogList = new List<GPRSDTULog>();
            int count = BaseParseUtility.ReadInt32(bodyByteArray, ref offSet);
            // A zero or negative count skips the loop but still appends an empty list.
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    GPRSDTULog gPRSDTULog = new GPRSDTULog();
                    gPRSDTULog.LogTime = BaseParseUtility.ReadDateTime(bodyByteArray, ref offSet);
                    gPRSDTULog.LogType = BaseParseUtility.ReadInt32(bodyByteArray, ref offSet);
                    gPRSDTULog.LogContent = BaseParseUtility.ReadString(bodyByteArray, ref offSet);
                    gPRSDTULogList.Add(gPRSDTULog);
                }
            }
            pwMessageBagData.Add(gPRSDTULogList);
        }
    }
}
