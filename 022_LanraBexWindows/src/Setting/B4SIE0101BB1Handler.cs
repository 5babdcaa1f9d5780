/*
 * Reads and writes the full configuration of one device model as a fixed binary record, exchanged
 * through the base handler's C2000 V2 calls. GetParam fetches the record on port 2000, and
 * SettingFromBytes walks it with one running offset into the network entry, sockets and COM
 * entries of the passed object. SettingToBytes writes the same fields back in the same order for
 * SetParam. Both directions need obj's NetWorkList, SocketList and ComList already sized, since
 * entries are stored by index and sockets are split evenly across COMs. GetParam and
 * GetStatusParam also attach the option lists the UI picks from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LanraBex.Entity;

namespace LanraBex.Windows.Setting
{
    public class B4SIE0101BB1Handler : BaseSettingHandler
    {
        public B4SIE0101BB1Handler()
        {
            ModelId = 4681;

            // With one COM and one socket, the layout below comes to 76 network bytes plus 184 COM
            // bytes, which equals this length.
            SettingDataLength = 260;
            StatusDataLength = 144;
        }

        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null) return false;

            const int peerPort = 2000;// C2000_CMD_GET_PARAM_V2端口
            byte[] received = GetC2000SettingV2(obj.MAC, peerPort);
            // A null reply reports failure and leaves obj untouched; parsing runs only on a
            // received record.
            if (received == null) return false;

            SettingFromBytes(received, obj);

            // Each successful read replaces obj's lists with freshly built ones.
            obj.BaudrateList = GetBaudrateList();
            obj.ParityList = GetParityList();
            obj.DataBitList = GetDatabitList();
            obj.StopBitList = GetStopbitList();
            obj.ComForwardingModeList = GetComForwardingModeList();

            return true;
        }

        /// <summary>
        /// Parses in strict wire order with one shared offset, so each read must consume exactly
        /// the bytes the device sends. Reordering or resizing any read shifts every later field.
        /// </summary>
        private void SettingFromBytes(byte[] data, BaseDeviceObject obj)
        {
            int offset = 0;
            // NetWork
            NetWorkParameters netWorkObj = new NetWorkParameters();
            // The static-IP word and the four addresses are read with the third argument false;
            // every later integer in this record uses true.
            netWorkObj.UseStaticIP = DeviceDataParse.ReadInt32(data, ref offset, false);
            netWorkObj.IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset, false));
            netWorkObj.IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset, false));
            netWorkObj.IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset, false));
            netWorkObj.IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset, false));

            netWorkObj.CanSetKeeplive = true;

            // Each keep-alive field takes a full 32-bit word on the wire and is narrowed to the
            // property's type here.
            netWorkObj.KeepliveSwitch = (UInt16)DeviceDataParse.ReadInt32(data, ref offset, true);
            netWorkObj.KeepPackType = (UInt16)DeviceDataParse.ReadInt32(data, ref offset, true);
            netWorkObj.KeepliveTime = (UInt32)DeviceDataParse.ReadInt32(data, ref offset, true);
            netWorkObj.KeepPackLen = (UInt16)DeviceDataParse.ReadInt32(data, ref offset, true);
            int maxLength = 40;
            // The pack field is always 40 bytes, so the offset moves by 40 whatever the stated
            // length. Only the first KeepPackLen bytes, at most 40, are decoded. Example:
            // KeepPackLen 3, type 0 and bytes 0A 1B 2C give "0A 1B 2C".
            byte[] netBuf = DeviceDataParse.ReadBytes(data, ref offset, maxLength);
            if (netWorkObj.KeepPackLen < maxLength) maxLength = (int)netWorkObj.KeepPackLen;
            // Type 0 shows hex bytes like "0A 1B", the form KeepliveToBytes writes back; any other
            // type is text.
            if (netWorkObj.KeepPackType != 0)
            {
                netWorkObj.KeeplivePack = Encoding.ASCII.GetString(netBuf, 0, maxLength).Trim('\0');
            }
            else
            {
                netWorkObj.KeeplivePack = BitConverter.ToString(netBuf, 0, maxLength).Replace("-", " ");
            }

            // Overwrites the first network entry in place, so the list must already hold at least
            // one slot.
            obj.NetWorkList[0] = netWorkObj;

            // Sockets&COMs
            int socketCountPerCom = obj.SocketList.Length / obj.ComList.Length;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                // Work mode and local port are sent once per COM and copied into each of its
                // sockets.
                int workMode = DeviceDataParse.ReadInt32(data, ref offset, true);
                int localPort = DeviceDataParse.ReadInt32(data, ref offset, true);
                for (int j = 0; j < socketCountPerCom; j++)
                {
                    // Socket
                    var socketObj = new SocketParameters();
                    socketObj.ComIndex = i;
                    socketObj.WorkMode = workMode;
                    socketObj.LocalPort = localPort;
                    // Each socket then has a 64-byte peer name followed by its peer port.
                    socketObj.PeerName = DeviceDataParse.ReadString(data, ref offset, 64);
                    socketObj.PeerPort = DeviceDataParse.ReadInt32(data, ref offset, true);
                    obj.SocketList[i * socketCountPerCom + j] = socketObj;
                }
                // The wire word is the inverse of UseSocket: 0 on the wire gives UseSocket 1, and
                // any nonzero value gives 0. The result is applied to every socket of this COM.
                int useSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref offset, true)));
                for (int j = 0; j < socketCountPerCom; j++)
                {
                    // Socket
                    obj.SocketList[i * socketCountPerCom + j].UseSocket = useSocket;
                }
                // Com
                var comObj = new ComParameters();
                comObj.ComIndex = i;
                comObj.Baudrate = DeviceDataParse.ReadInt32(data, ref offset, true);
                comObj.Databit = DeviceDataParse.ReadInt32(data, ref offset, true);
                comObj.Parity = DeviceDataParse.ReadInt32(data, ref offset, true);
                comObj.Stopbit = DeviceDataParse.ReadInt32(data, ref offset, true);
                comObj.FlowCtrl = DeviceDataParse.ReadInt32(data, ref offset, true);
                comObj.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref offset, true);
                comObj.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref offset, true);
                // The 16 bytes between MaxFrameLength and WorkMode map to no field; SettingToBytes
                // fills them with zeros.
                offset += 16;
                comObj.WorkMode = DeviceDataParse.ReadInt32(data, ref offset, true);
                comObj.ComForwardingMode = DeviceDataParse.ReadInt32(data, ref offset, true);
                comObj.RegisterSwitch = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref offset, true));
                comObj.RegisterType = DeviceDataParse.ReadInt32(data, ref offset, true);
                comObj.RegisterLength = DeviceDataParse.ReadInt32(data, ref offset, true);
                maxLength = 40;
                // As with the keep-alive pack, the 40-byte register field is consumed in full, and
                // only the first RegisterLength bytes, capped at 40, are decoded.
                netBuf = DeviceDataParse.ReadBytes(data, ref offset, maxLength);
                if (comObj.RegisterLength < maxLength) maxLength = comObj.RegisterLength;
                // Register data uses the keep-alive rule: type 0 is hex and any other type is text.
                if (comObj.RegisterType == 0)
                {
                    comObj.RegisterData = BitConverter.ToString(netBuf, 0, maxLength).Replace("-", " ");
                }
                else
                {
                    comObj.RegisterData = Encoding.ASCII.GetString(netBuf, 0, maxLength);
                }
                obj.ComList[i] = comObj;
            }
        }

        /// <summary>
        /// A null object fails before any bytes are built. Otherwise the result is whatever
        /// SetC2000SettingV2 reports for the send.
        /// </summary>
        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null) return false;
            byte[] buffer = SettingToBytes(obj);

            return SetC2000SettingV2(obj.MAC, buffer);
        }

        /// <summary>
        /// Builds the record in exactly the order SettingFromBytes reads it, so a record that is
        /// read and then written back keeps every field at the same offset.
        /// </summary>
        private byte[] SettingToBytes(BaseDeviceObject obj)
        {
            List<byte> settingBytes = new List<byte>();
            settingBytes.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].UseStaticIP, FieldType.INT32));
            settingBytes.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPAddr));
            settingBytes.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPNetMask));
            settingBytes.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPGateway));
            settingBytes.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPDnsServer));
            settingBytes.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveSwitch, FieldType.INT32, true));
            settingBytes.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepPackType, FieldType.INT32, true));
            settingBytes.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveTime, FieldType.INT32, true));

            // The pack is converted from its text form by KeepliveToBytes, cut to 40 bytes if
            // longer, and written as a length word followed by a zero-padded 40-byte field. The
            // length comes from the converted bytes, not from KeepPackLen: if the conversion
            // yields 2 bytes, the word is 2 and 38 zero bytes follow.
            byte[] bytes = new byte[40];
            byte[] buff = BaseDeviceObject.KeepliveToBytes(obj.NetWorkList[0].KeepPackType, obj.NetWorkList[0].KeeplivePack);
            int len = buff.Length;
            if (len > bytes.Length) len = bytes.Length;
            Array.Copy(buff, bytes, len);
            settingBytes.AddRange(DeviceDataParse.ObjectToBytes(len, FieldType.INT32, true));
            settingBytes.AddRange(bytes);
            int socketCountPerCom = obj.SocketList.Length / obj.ComList.Length;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                // Work mode and local port come only from the first socket of each COM, since the
                // wire holds one value per COM. Different values on its other sockets are not
                // sent.
                settingBytes.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socketCountPerCom].WorkMode, FieldType.INT32, true));
                settingBytes.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socketCountPerCom].LocalPort, FieldType.INT32, true));
                for (int j = 0; j < socketCountPerCom; j++)
                {
                    // Peer names go out as fixed 64-byte fields, matching the 64-byte read.
                    settingBytes.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socketCountPerCom + j].PeerName, FieldType.String, false, 64));
                    settingBytes.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socketCountPerCom + j].PeerPort, FieldType.INT32, true));
                }
                // UseSocket, taken from the COM's first socket, is inverted back to the wire form,
                // so UseSocket 1 writes 0.
                settingBytes.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(obj.SocketList[i * socketCountPerCom].UseSocket)), FieldType.INT32, true));

                settingBytes.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Baudrate, FieldType.INT32, true));
                settingBytes.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Databit, FieldType.INT32, true));
                settingBytes.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Parity, FieldType.INT32, true));
                settingBytes.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Stopbit, FieldType.INT32, true));
                settingBytes.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].FlowCtrl, FieldType.INT32, true));
                settingBytes.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].IntervalTimeout, FieldType.UINT32, true));
                settingBytes.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].MaxFrameLength, FieldType.UINT32, true));
                // Zero bytes fill the 16-byte gap that SettingFromBytes skips.
                settingBytes.AddRange(new byte[16]);
                settingBytes.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].WorkMode, FieldType.INT32, true));
                settingBytes.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].ComForwardingMode, FieldType.INT32, true));
                // The register switch goes out as 1 or 0.
                settingBytes.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(obj.ComList[i].RegisterSwitch), FieldType.INT32, true));
                settingBytes.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].RegisterType, FieldType.INT32, true));

                // Register data follows the same length-word-plus-40-byte rule as the keep-alive
                // pack, with the length taken from RegisterToBytes' output rather than
                // RegisterLength.
                bytes = new byte[40];
                buff = BaseDeviceObject.RegisterToBytes(obj.ComList[i].RegisterType, obj.ComList[i].RegisterData);
                len = buff.Length;
                if (len > bytes.Length) len = bytes.Length;
                Array.Copy(buff, bytes, len);
                settingBytes.AddRange(DeviceDataParse.ObjectToBytes(len, FieldType.INT32, true));
                settingBytes.AddRange(bytes);
            }
            return settingBytes.ToArray();
        }

        /// <summary>
        /// Keeps the base status read and its result, then attaches the option lists whenever obj
        /// is not null, even if the base read failed.
        /// </summary>
        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            bool r = base.GetStatusParam(obj);
            if (obj != null)
            {
                obj.BaudrateList = GetBaudrateList();
                obj.ParityList = GetParityList();
                obj.DataBitList = GetDatabitList();
                obj.StopBitList = GetStopbitList();
                obj.ComForwardingModeList = GetComForwardingModeList();
            }
            return r;
        }

        /// <summary>
        /// Keys are the baud rates themselves. A new list is built on each call, so every object
        /// gets its own copy.
        /// </summary>
        private List<KeyValuePair<int, string>> GetBaudrateList()
        {
            var BaudRateList = new List<KeyValuePair<int, string>>()
                {
                    new KeyValuePair<int, string>(1200, "1200"),
                    new KeyValuePair<int, string>(2400, "2400"),
                    new KeyValuePair<int, string>(4800, "4800"),
                    new KeyValuePair<int, string>(9600, "9600"),
                    new KeyValuePair<int, string>(19200, "19200"),
                    new KeyValuePair<int, string>(28800, "28800"),
                    new KeyValuePair<int, string>(38400, "38400"),
                    new KeyValuePair<int, string>(57600, "57600"),
                    new KeyValuePair<int, string>(115200, "115200"),
                    new KeyValuePair<int, string>(128000, "128000"),
                    new KeyValuePair<int, string>(230400, "230400"),
                    new KeyValuePair<int, string>(256000, "256000"),
                    new KeyValuePair<int, string>(460800, "460800"),
                    new KeyValuePair<int, string>(500000, "500000"),
                    new KeyValuePair<int, string>(512000, "512000"),
                    new KeyValuePair<int, string>(600000, "600000"),
                    new KeyValuePair<int, string>(750000, "750000"),
                    new KeyValuePair<int, string>(921600, "921600")
                };
            return BaudRateList;
        }

        /// <summary>
        /// Keys are ComParityEnum values cast to int. Labels are looked up in the current language
        /// each time the list is built.
        /// </summary>
        private List<KeyValuePair<int, string>> GetParityList()
        {
            var ParityList = new List<KeyValuePair<int, string>>()
                {
                    new KeyValuePair<int, string>((int)ComParityEnum.None,WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.No")),
                    new KeyValuePair<int, string>((int)ComParityEnum.Odd,WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.OddCheck")),
                    new KeyValuePair<int, string>((int)ComParityEnum.Even,WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.EvenCheck")),
                };
            return ParityList;
        }

        /// <summary>
        /// Keys are ComStopBitEnum values cast to int, and labels show the stop-bit counts.
        /// </summary>
        private List<KeyValuePair<int, string>> GetStopbitList()
        {
            var StopBitList = new List<KeyValuePair<int, string>>()
                {
                    new KeyValuePair<int, string>((int)ComStopBitEnum.N1, "1"),
                    new KeyValuePair<int, string>((int)ComStopBitEnum.N1_5,"1.5"),
                    new KeyValuePair<int, string>((int)ComStopBitEnum.N2,"2")
                };
            return StopBitList;
        }

        private List<KeyValuePair<int, string>> GetDatabitList()
        {
            var DataBitList = new List<KeyValuePair<int, string>>()
                {
                    new KeyValuePair<int, string>((int)DataInterval.Eight,"8")//仅支持8位
                };
            return DataBitList;
        }

        /// <summary>
        /// Keys 0 to 2 are the stored forwarding-mode values. Labels are looked up by language key
        /// when the list is built.
        /// </summary>
        private List<KeyValuePair<int, string>> GetComForwardingModeList()
        {
            var ComForwardingModeList = new List<KeyValuePair<int, string>>()
                {
                    new KeyValuePair<int, string>(0,WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType1")),
                    new KeyValuePair<int, string>(1,WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType5")),
                    new KeyValuePair<int, string>(2,WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType7"))

                };
            return ComForwardingModeList;
        }
    }
}
