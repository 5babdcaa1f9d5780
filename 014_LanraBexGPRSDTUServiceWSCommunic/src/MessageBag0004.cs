/*
 * Encodes and decodes the body of message ID 4: an int count followed by that many pairs of a
 * ulong key and an int value. The pairs are carried as a Dictionary<ulong,int> in list item 0.
 * ParseBody appends exactly one dictionary, possibly empty, so readers find it at index 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.WSCommunication
{
    public class MessageBag0004 : IWSMessageBagParser
    {
        public int[] ParsingMsgIDs
        {
            get
            {
                return new int[] { WSMessageID.WSM_0x00000004 };
            }
        }

        public void BodyToBytes(Stream stream, List<object> pwMessageBagData)
        {
            // An empty list writes no bytes at all. A non-dictionary item 0 writes a count of 0.
            if (pwMessageBagData.Count > 0)
            {
                Dictionary<ulong, int> deviceNumber_UploadTimeoutDic = pwMessageBagData[0] as Dictionary<ulong, int>;
                if (deviceNumber_UploadTimeoutDic != null)
                {
                    BaseParseUtility.WriteObject(stream, deviceNumber_UploadTimeoutDic.Count);
                    foreach (KeyValuePair<ulong, int> item in deviceNumber_UploadTimeoutDic)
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
            Dictionary<ulong, int> deviceNumber_UploadTimeoutDic = new Dictionary<ulong, int>();
            // A zero or negative count skips the loop and still appends an empty dictionary.
            int count = BaseParseUtility.ReadInt32(bodyByteArray, ref offSet);
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    ulong deviceSerialNumber = BaseParseUtility.ReadUInt64(bodyByteArray, ref offSet);
                    int uploadTimeout = BaseParseUtility.ReadInt32(bodyByteArray, ref offSet);
                    // Every pair is read so the offset stays aligned, but only the first value per
                    // key is kept. For example, pairs (7,30) then (7,60) give {7:30}.
                    if (!deviceNumber_UploadTimeoutDic.ContainsKey(deviceSerialNumber))
                    {
                        deviceNumber_UploadTimeoutDic.Add(deviceSerialNumber, uploadTimeout);
                    }
                }
            }
            pwMessageBagData.Add(deviceNumber_UploadTimeoutDic);
        }
    }
}
