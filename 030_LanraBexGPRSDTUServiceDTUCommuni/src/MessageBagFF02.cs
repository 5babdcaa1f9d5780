/*
 * Decodes the body of command FF02 into a GPRSDTUDeviceInfo and appends it to the message data
 * list; BodyToBytes writes nothing. The body is read as a 4-byte device type, a 4-byte version, an
 * 8-byte serial number and four 20-byte GBK text fields, 96 bytes in all.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using WelneTro.DataSerialization;
using WelneTro;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
    public class MessageBagFF02 : IDTUMessageBagParser
    {
        #region IDTUMessageBagParser 成员

        public int[] ParsingMsgIDs
        {
            get
            {
                return new int[] { DTUCommandWords.FF02 };
            }
        }

        /// <summary>
        /// Writes no bytes, so a bag built with this command has an empty body.
        /// </summary>
        public void BodyToBytes(Stream stream, List<object> pwMessageBagData)
        {
        }

        public void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
        {
            GPRSDTUDeviceInfo info = new GPRSDTUDeviceInfo();
            info.DeviceType = BaseParseUtility.ReadInt32(bodyByteArray, ref offSet);
            info.Version = BaseParseUtility.ReadInt32(bodyByteArray, ref offSet);
            info.DeviceSerialNumber = BaseParseUtility.ReadUInt64(bodyByteArray, ref offSet);
            // Each text field is a fixed 20-byte slot. Whitespace is trimmed first and NUL padding
            // second, so "AB \0\0" becomes "AB " with the space kept.
            info.DeviceName = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 20)).Trim().Trim('\0');
            info.IMEI = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 20)).Trim().Trim('\0');
            info.ICCID = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 20)).Trim().Trim('\0');
            info.IMSI = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 20)).Trim().Trim('\0');

            pwMessageBagData.Add(info);
        }

        #endregion
    }
}
