/*
 * Converts DTU settings for message 0xFF0D between three objects and a fixed-order binary body.
 * BodyToBytes takes a base object, a network object and a serial/link object from list positions
 * 0, 1 and 2 and writes their fields in sequence. ParseBody reads the same fields in the same
 * order, advancing the shared offset, and then appends three new objects in that order. Text
 * fields are GBK encoded into fixed-width, zero-padded slots by StringToBytes and trimmed of zero
 * padding when read back. The two repeating lists are each preceded by a one-byte count, so the
 * body length varies with the entry counts.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using WelneTro;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
    public class MessageBagFF0D : IDTUMessageBagParser
    {
        public int[] ParsingMsgIDs { get { return new int[] { 0xFF0D }; } }

        /// <summary>
        /// Each of the three sections is written only when its list slot exists and holds an object
        /// of the expected type; a missing or mistyped slot writes nothing for that section, so
        /// later sections move earlier in the stream. ParseBody always reads all three sections, so
        /// a body meant to be parsed there needs all three present.
        /// </summary>
        public void BodyToBytes(Stream stream, List<object> pwMessageBagData)
        {          
            // 第一项为DTU的配置参数
            if (pwMessageBagData.Count > 0 && pwMessageBagData[0] != null)
            {
                GPRSDTUBasePara basePara = pwMessageBagData[0] as GPRSDTUBasePara;
                if (basePara != null)
                {
                    // The base section is exactly 28 bytes: an 8-byte password slot followed by a
                    // 20-byte name slot.
                    BaseParseUtility.WriteObject(stream, StringToBytes(basePara.Password, 8));
                    BaseParseUtility.WriteObject(stream, StringToBytes(basePara.DeviceName, 20));
                }
            }

            // 第二项为 DTU的网络设置参数
            if (pwMessageBagData.Count > 1 && pwMessageBagData[1] != null)
            {
                GPRSDTUNetworkPara networkPara = pwMessageBagData[1] as GPRSDTUNetworkPara;
                if (networkPara != null)
                {
                    // The main server and spare server are written as address slot then port, each
                    // address taking a fixed 64 bytes regardless of its text length.
                    BaseParseUtility.WriteObject(stream, StringToBytes(networkPara.ServerIP, 64));
                    // ParseBody reads each port as a 32-bit integer, so the two sides line up only
                    // if WriteObject emits four bytes for this port value.
                    BaseParseUtility.WriteObject(stream, networkPara.ServerPort);
                    BaseParseUtility.WriteObject(stream, StringToBytes(networkPara.SpareServerIP, 64));
                    BaseParseUtility.WriteObject(stream, networkPara.SpareServerPort);
                    BaseParseUtility.WriteObject(stream, BaseParseUtility.ParseIP(networkPara.DNS));
                    BaseParseUtility.WriteObject(stream, BaseParseUtility.ParseIP(networkPara.SpareDNS));
                }
            }

            // 第三项为 DTU的串口参数
            if (pwMessageBagData.Count > 2 && pwMessageBagData[2] != null)
            {
                GPRSDTUComPara comPara = pwMessageBagData[2] as GPRSDTUComPara;
                if (comPara != null)
                {
                    // Each of these settings is narrowed to one byte; in an unchecked context only
                    // the low 8 bits survive, so 300 would be written as 44.
                    BaseParseUtility.WriteObject(stream, (byte)comPara.Baudrate);
                    BaseParseUtility.WriteObject(stream, (byte)comPara.Databit);
                    BaseParseUtility.WriteObject(stream, (byte)comPara.Parity);
                    BaseParseUtility.WriteObject(stream, (byte)comPara.Stopbit);
                    BaseParseUtility.WriteObject(stream, StringToBytes(comPara.APNName, 20));
                    BaseParseUtility.WriteObject(stream, StringToBytes(comPara.APNUserName, 20));
                    BaseParseUtility.WriteObject(stream, StringToBytes(comPara.APNPassword, 20));
                    BaseParseUtility.WriteObject(stream, StringToBytes(comPara.SIMPINCode, 8));
                    BaseParseUtility.WriteObject(stream, StringToBytes(comPara.SIMPUKCode, 8));
                    BaseParseUtility.WriteObject(stream, (UInt16)comPara.HeartbeatInterval);
                    BaseParseUtility.WriteObject(stream, (UInt16)comPara.AutoOffLineTime);
                    BaseParseUtility.WriteObject(stream, (UInt16)comPara.BreakConnectionTimes);
                    BaseParseUtility.WriteObject(stream, (UInt16)comPara.BreakConnectionInterval);
                    BaseParseUtility.WriteObject(stream, (byte)comPara.ForwardingProtocol);
                    BaseParseUtility.WriteObject(stream, (byte)comPara.OnlineMode);
                    BaseParseUtility.WriteObject(stream, (byte)comPara.WakeupOnlineConfiguration);
                    List<string> numberList = comPara.SpecificNumberItems;
                    // The count is cast to a byte while the loop still writes every entry; 256
                    // numbers would give a count of 0 followed by 5120 bytes, and ParseBody would
                    // then read none of them.
                    BaseParseUtility.WriteObject(stream, (byte)numberList.Count);
                    for (int i = 0; i < numberList.Count; ++i)
                    {
                        BaseParseUtility.WriteObject(stream, StringToBytes(numberList[i], 20));
                    }
                    // Each time entry is written as its raw bytes with no per-entry length, while
                    // ParseBody reads exactly four bytes per entry, so every inner list must hold
                    // four bytes for the body to parse back.
                    List<List<byte>> timeOnlines = comPara.TimeOnlineItems;
                    BaseParseUtility.WriteObject(stream, (byte)timeOnlines.Count);
                    for (int j = 0; j < timeOnlines.Count; ++j)
                    {
                        foreach (byte data in timeOnlines[j])
                        {
                            BaseParseUtility.WriteObject(stream, data);
                        }
                    }
                    BaseParseUtility.WriteObject(stream, (byte)comPara.MaliciousSMSError);
                    BaseParseUtility.WriteObject(stream, (UInt16)comPara.MaliciousSMSShieldingTime);
                    BaseParseUtility.WriteObject(stream, (byte)comPara.CommunicationMode);
                    BaseParseUtility.WriteObject(stream, StringToBytes(comPara.RegData, 20));
                    BaseParseUtility.WriteObject(stream, (UInt16)comPara.NoDataReconnectTime);
                }
            }
        }

        /// <summary>
        /// Encodes text as GBK into a slot of exactly len bytes: longer text is cut at len bytes
        /// and shorter text is zero padded. For example "abc" with len 8 gives three text bytes
        /// then five zeros. A null string throws from GetBytes.
        /// </summary>
        private byte[] StringToBytes(string str, int len)
        {
            byte[] bytes = new byte[len];
            byte[] srcBytes = Encoding.GetEncoding("GBK").GetBytes(str);
            if (srcBytes.Length > bytes.Length)
            {
                Array.Copy(srcBytes, bytes, bytes.Length);
            }
            else
            {
                Array.Copy(srcBytes, bytes, srcBytes.Length);
            }
            return bytes;
        }

        /// <summary>
        /// Reads the three sections field by field from bodyByteArray starting at offSet, with
        /// every read advancing offSet, so the field order here must match BodyToBytes exactly. On
        /// return offSet points just past the last field read.
        /// </summary>
        public void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
        {
            // 第一项为DTU的配置参数
            GPRSDTUBasePara basePara = new GPRSDTUBasePara();
            // Text slots are decoded at their full width and then trimmed; an 8-byte slot holding
            // "1234" and four zero bytes yields "1234".
            basePara.Password = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 8)).Trim().Trim(new char[] { '\0' });
            basePara.DeviceName = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 20)).Trim().Trim(new char[] { '\0' });

            // 第二项为 DTU的网络设置参数
            GPRSDTUNetworkPara networkPara = new GPRSDTUNetworkPara();
            networkPara.ServerIP = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 64)).Trim().Trim(new char[] { '\0' });
            networkPara.ServerPort = BaseParseUtility.ReadInt32(bodyByteArray, ref offSet);
            networkPara.SpareServerIP = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 64)).Trim().Trim(new char[] { '\0' });
            networkPara.SpareServerPort = BaseParseUtility.ReadInt32(bodyByteArray, ref offSet);
            networkPara.DNS = BaseParseUtility.ReadIP(bodyByteArray, ref offSet);
            networkPara.SpareDNS = BaseParseUtility.ReadIP(bodyByteArray, ref offSet);

            // 第三项为 DTU的串口参数
            GPRSDTUComPara comPara = new GPRSDTUComPara();
            comPara.Baudrate = BaseParseUtility.ReadByte(bodyByteArray, ref offSet);
            comPara.Databit = BaseParseUtility.ReadByte(bodyByteArray, ref offSet);
            comPara.Parity = BaseParseUtility.ReadByte(bodyByteArray, ref offSet);
            comPara.Stopbit = BaseParseUtility.ReadByte(bodyByteArray, ref offSet);
            comPara.APNName = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 20)).Trim().Trim(new char[] { '\0' });
            comPara.APNUserName = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 20)).Trim().Trim(new char[] { '\0' });
            comPara.APNPassword = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 20)).Trim().Trim(new char[] { '\0' });
            comPara.SIMPINCode = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 8)).Trim().Trim(new char[] { '\0' });
            comPara.SIMPUKCode = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 8)).Trim().Trim(new char[] { '\0' });
            comPara.HeartbeatInterval = BaseParseUtility.ReadInt16(bodyByteArray, ref offSet);
            comPara.AutoOffLineTime = BaseParseUtility.ReadInt16(bodyByteArray, ref offSet);
            comPara.BreakConnectionTimes = BaseParseUtility.ReadInt16(bodyByteArray, ref offSet);
            comPara.BreakConnectionInterval = BaseParseUtility.ReadInt16(bodyByteArray, ref offSet);
            comPara.ForwardingProtocol = BaseParseUtility.ReadByte(bodyByteArray, ref offSet);
            comPara.OnlineMode = BaseParseUtility.ReadByte(bodyByteArray, ref offSet);
            comPara.WakeupOnlineConfiguration = BaseParseUtility.ReadByte(bodyByteArray, ref offSet);
            // A one-byte count precedes the fixed 20-byte number slots, so a count of 2 consumes 1
            // + 40 bytes.
            int length = BaseParseUtility.ReadByte(bodyByteArray, ref offSet);
            List<string> items = new List<string>();
            for (int i = 0; i < length; ++i)
            {
                items.Add(Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 20)).Trim().Trim(new char[] { '\0' }));
            }
            comPara.SpecificNumberItems = items;

            // A one-byte count precedes the time entries, each exactly four bytes; a count of 3
            // consumes 1 + 12 bytes.
            int timeCount = BaseParseUtility.ReadByte(bodyByteArray, ref offSet);
            List<List<byte>> timeItems = new List<List<byte>>();
            for (int i = 0; i < timeCount; ++i)
            {
                List<byte> listByte = new List<byte>();
                listByte.Add(BaseParseUtility.ReadByte(bodyByteArray, ref offSet));
                listByte.Add(BaseParseUtility.ReadByte(bodyByteArray, ref offSet));
                listByte.Add(BaseParseUtility.ReadByte(bodyByteArray, ref offSet));
                listByte.Add(BaseParseUtility.ReadByte(bodyByteArray, ref offSet));
                timeItems.Add(listByte);
            }
            comPara.TimeOnlineItems = timeItems;
            comPara.MaliciousSMSError = BaseParseUtility.ReadByte(bodyByteArray, ref offSet);
            comPara.MaliciousSMSShieldingTime = BaseParseUtility.ReadInt16(bodyByteArray, ref offSet);
            comPara.CommunicationMode = BaseParseUtility.ReadByte(bodyByteArray, ref offSet);
            comPara.RegData = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 20)).Trim().Trim(new char[] { '\0' });
            // Read as unsigned and widened to int, so 0xFFFF becomes 65535 rather than a negative
            // value.
            comPara.NoDataReconnectTime = (int)(BaseParseUtility.ReadUInt16(bodyByteArray, ref offSet));

            // The objects are appended only after every field has been read, in the order base,
            // network, serial, which matches the positions BodyToBytes takes them from.
            pwMessageBagData.Add(basePara);
            pwMessageBagData.Add(networkPara);
            pwMessageBagData.Add(comPara);
        }
    }
}
