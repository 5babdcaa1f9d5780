/*
 * Encodes and decodes a list of strings for response ID 65536 | 6 as an int count followed by that
 * many strings. The strings are carried as a List<string> in message list item 0. ParseBody always
 * appends exactly one list, possibly empty, at index 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.WSCommunication
{
    public class MessageBag1006 : IWSMessageBagParser
    {
        public int[] ParsingMsgIDs
        {
            get
            {
                return new int[] { WSMessageID.WSM_0x00001006 };
            }
        }

        public void BodyToBytes(Stream stream, List<object> pwMessageBagData)
        {
            if (pwMessageBagData.Count > 0)
            {
                List<string> dataList = pwMessageBagData[0] as List<string>;
                // A null or empty list, or a non-List<string> item 0, writes a count of 0. An
                // empty message list writes no bytes.
                if (dataList != null && dataList.Count > 0)
                {
                    BaseParseUtility.WriteObject(stream, dataList.Count);
                    foreach (string item in dataList)
                    {
                        BaseParseUtility.WriteObject(stream, item);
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
            List<string> dataList = new List<string>();
            int count = BaseParseUtility.ReadInt32(bodyByteArray, ref offSet);
            // A zero or negative count reads no strings but still appends an empty list.
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    string data = BaseParseUtility.ReadString(bodyByteArray, ref offSet);
                    dataList.Add(data);
                }
            }
            pwMessageBagData.Add(dataList);
        }
    }
}
