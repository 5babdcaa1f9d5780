/*
 * Encodes and decodes the body of response ID 65536 | 3: an int count followed by that many pairs
 * of a ulong key and an int value. The pairs are carried as a Dictionary<ulong,int> in list item
 * 0. ParseBody appends exactly one dictionary, possibly empty, at index 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.WSCommunication
{
    public class MessageBag1003 : IWSMessageBagParser
    {
        public int[] ParsingMsgIDs
        {
            get
            {
                return new int[] { WSMessageID.WSM_0x00001003 };
            }
        }

        public void BodyToBytes(Stream stream, List<object> pwMessageBagData)
        {
            // An empty list writes no bytes at all. A non-dictionary item 0 writes a count of 0.
            if (pwMessageBagData.Count > 0)
            {
                Dictionary<ulong, int> deviceHotDataFlowDic = pwMessageBagData[0] as Dictionary<ulong, int>;
                if (deviceHotDataFlowDic != null)
                {
                    BaseParseUtility.WriteObject(stream, deviceHotDataFlowDic.Count);
                    foreach (KeyValuePair<ulong, int> item in deviceHotDataFlowDic)
                    {
                        BaseParseUtility.WriteObject(stream, item.Key);
                        BaseParseUtility.WriteObject(stream, item.Value);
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
            Dictionary<ulong, int> deviceHotDataFlowDic = new Dictionary<ulong, int>();
            int count = BaseParseUtility.ReadInt32(bodyByteArray, ref offSet);
            // A zero or negative count skips the loop but still appends an empty dictionary.
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    ulong deviceSerialNumber = BaseParseUtility.ReadUInt64(bodyByteArray, ref offSet);
                    int hotDataFlow = BaseParseUtility.ReadInt32(bodyByteArray, ref offSet);
                    // Every pair is read so the offset stays aligned. Only the first value per key
                    // is kept, so (9,5) then (9,8) gives {9:5}.
                    if (!deviceHotDataFlowDic.ContainsKey(deviceSerialNumber))
                    {
                        deviceHotDataFlowDic.Add(deviceSerialNumber, hotDataFlow);
                    }
                }
            }
            pwMessageBagData.Add(deviceHotDataFlowDic);
        }
    }
}
