/*
 * Encodes and decodes the body of command FF03 as a device information record: a 4-byte device
 * type, a 4-byte version, an 8-byte serial number and four GBK text fields held in 20-byte slots.
 * BodyToBytes takes the record from the first item of the message data list, and ParseBody reads
 * the fields in the same order and appends a new record to the list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using WelneTro.DataSerialization;
using WelneTro;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
    public class MessageBagFF03 : IDTUMessageBagParser
    {
        #region IDTUMessageBagParser 成员

        public int[] ParsingMsgIDs
        {
            get
            {
                return new int[] { DTUCommandWords.FF03 };
            }
        }

        /// <summary>
        /// Writes nothing when the list is empty or its first item is not a GPRSDTUDeviceInfo,
        /// which leaves an empty body.
        /// </summary>
        public void BodyToBytes(Stream stream, List<object> pwMessageBagData)
        {
            if (pwMessageBagData.Count > 0)
            {
                GPRSDTUDeviceInfo devInfo = pwMessageBagData[0] as GPRSDTUDeviceInfo;
                if (devInfo != null)
                {
                    BaseParseUtility.WriteObject(stream, devInfo.DeviceType);
                    BaseParseUtility.WriteObject(stream, devInfo.Version);
                    BaseParseUtility.WriteObject(stream, devInfo.DeviceSerialNumber);
                    BaseParseUtility.WriteObject(stream, StringToBytes(devInfo.DeviceName, 20));
                    BaseParseUtility.WriteObject(stream, StringToBytes(devInfo.IMEI, 20));
                    BaseParseUtility.WriteObject(stream, StringToBytes(devInfo.ICCID, 20));
                    BaseParseUtility.WriteObject(stream, StringToBytes(devInfo.IMSI, 20));
                }
            }
        }
        /// <summary>
        /// Always returns exactly len bytes: the GBK encoding of str, cut after len bytes or padded
        /// with zero bytes. With len 20, "DTU" gives 3 text bytes followed by 17 zeros. The cut
        /// counts bytes, not characters.
        /// </summary>
        private byte[] StringToBytes(string str, int len)
        {
            byte[] dataArr = new byte[len];
            
             byte[] getStr = Encoding.GetEncoding("GBK").GetBytes(str);
            if (getStr.Length > dataArr.Length)
            {
                Array.Copy(getStr, dataArr, dataArr.Length);
            }
            else
            {
                Array.Copy(getStr, dataArr, getStr.Length);
            }
            return dataArr;
        }

        public void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
        {
            GPRSDTUDeviceInfo info = new GPRSDTUDeviceInfo();
            info.DeviceType = BaseParseUtility.ReadInt32(bodyByteArray, ref offSet);
            info.Version = BaseParseUtility.ReadInt32(bodyByteArray, ref offSet);
            info.DeviceSerialNumber = BaseParseUtility.ReadUInt64(bodyByteArray, ref offSet);
            // Trim('\0') removes the zero padding written by StringToBytes, so a name that fits in
            // 20 GBK bytes comes back without its padding.
            info.DeviceName = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 20)).Trim().Trim('\0');
            info.IMEI = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 20)).Trim().Trim('\0');
            info.ICCID = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 20)).Trim().Trim('\0');
            info.IMSI = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 20)).Trim().Trim('\0');

            pwMessageBagData.Add(info);
        }

        #endregion
    }
}
