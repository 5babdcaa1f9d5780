/*
 * Encodes and decodes device-info records for response ID 65536 | 2. Unlike the other bodies, the
 * records sit directly in the message list, one per item, rather than inside a collection at index
 * 0. Each record is two ints, a ulong and four fixed 20-byte GBK text fields. StringToBytes pads
 * or cuts the text on the way out, and ParseBody trims it on the way in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using WelneTro;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.WSCommunication
{
    public class MessageBag1002 : IWSMessageBagParser
    {
        public int[] ParsingMsgIDs
        {
            get
            {
                return new int[] { WSMessageID.WSM_0x00001002 };
            }
        }

        public void BodyToBytes(Stream stream, List<object> pwMessageBagData)
        {
            // The count written is the list's full Count. Every item must be a GPRSDTUDeviceInfo
            // for the number of records that follow to equal this count.
            BaseParseUtility.WriteObject(stream, pwMessageBagData.Count);
            if (pwMessageBagData.Count > 0)
            {
                foreach (object item in pwMessageBagData)
                {
                    GPRSDTUDeviceInfo deviceInfo = item as GPRSDTUDeviceInfo;
                    if (deviceInfo != null)
                    {
                        BaseParseUtility.WriteObject(stream, deviceInfo.DeviceType);
                        BaseParseUtility.WriteObject(stream, deviceInfo.Version);
                        BaseParseUtility.WriteObject(stream, deviceInfo.DeviceSerialNumber);
                        // Each text field goes out as a 20-byte block, which ParseBody reads back
                        // with a fixed length of 20 in the same order: name, IMEI, ICCID, IMSI.
                        BaseParseUtility.WriteObject(stream, StringToBytes(deviceInfo.DeviceName, 20));
                        BaseParseUtility.WriteObject(stream, StringToBytes(deviceInfo.IMEI, 20));
                        BaseParseUtility.WriteObject(stream, StringToBytes(deviceInfo.ICCID, 20));
                        BaseParseUtility.WriteObject(stream, StringToBytes(deviceInfo.IMSI, 20));
                    }
                }
            }
        }

        /// <summary>
        /// Returns a zero-filled block of exactly len bytes holding the GBK bytes of str. Longer
        /// text is cut at len bytes, possibly inside a two-byte character. Shorter text is padded
        /// with zeros, so a 5-byte name gives 5 bytes then 15 zeros. str must not be null, because
        /// Encoding.GetBytes throws on null.
        /// </summary>
        private byte[] StringToBytes(string str, int len)
        {
            byte[] buffer = new byte[len];
            byte[] tmpBuffer = Encoding.GetEncoding("GBK").GetBytes(str);
            if (tmpBuffer.Length > buffer.Length)
            {
                Array.Copy(tmpBuffer, buffer, buffer.Length);
            }
            else
            {
                Array.Copy(tmpBuffer, buffer, tmpBuffer.Length);
            }
            return buffer;
        }

        public void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
        {
            int count = BaseParseUtility.ReadInt32(bodyByteArray, ref offSet);
            // A zero or negative count adds no records.
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    GPRSDTUDeviceInfo deviceInfo = new GPRSDTUDeviceInfo();
                    deviceInfo.DeviceType = BaseParseUtility.ReadInt32(bodyByteArray, ref offSet);
                    deviceInfo.Version = BaseParseUtility.ReadInt32(bodyByteArray, ref offSet);
                    deviceInfo.DeviceSerialNumber = BaseParseUtility.ReadUInt64(bodyByteArray, ref offSet);
                    // Trim() runs before the NUL trim, and '\0' is not whitespace. So "ab  "
                    // padded with zeros ends at the NULs, Trim() leaves it unchanged, and the
                    // result is "ab  " with its spaces kept.
                    deviceInfo.DeviceName = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 20)).Trim().Trim((char)0);
                    deviceInfo.IMEI = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 20)).Trim().Trim((char)0);
                    deviceInfo.ICCID = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 20)).Trim().Trim((char)0);
                    deviceInfo.IMSI = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 20)).Trim().Trim((char)0);
                    pwMessageBagData.Add(deviceInfo);
                }
            }
        }
    }
}
