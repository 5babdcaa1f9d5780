/*
 * Converts one device model's settings between a BaseDeviceObject and the flat byte layout
 * exchanged with the device, and reads a separate status block. GetParam fetches the settings
 * buffer and parses it in order, with a running index, into network, serial-port and socket
 * parameters. When VersionCompare("5.0", obj.Version) returns true, it also attaches fixed choice
 * lists for baud rate, parity, stop bits and data bits. SetParam serializes the same fields in the
 * same order and sends them, and GetStatusParam reads a fixed-length status buffer with a
 * different layout. The object's ComList and SocketList arrays must already be sized, because each
 * port owns an equal slice of SocketList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LanraBex.Entity;
using LanraBex.Windows.Common;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Helper;
using LanraBex.Message;


namespace LanraBex.Windows.Setting
{
    public class B2SFE0101BB6Handler : BaseSettingHandler
    {
        public B2SFE0101BB6Handler()
        {
            // StatusDataLength is enforced in GetStatusParam, which rejects any status buffer
            // whose length is not exactly 132.
            ModelId = 4365;
            SettingDataLength = 600;
            StatusDataLength = 132;
        }

        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }

            byte[] buff = GetC2000SettingV2(obj.MAC, 2000, null, -1);
            // A null buffer means the read failed; the object is left unchanged and false is
            // returned.
            if (buff == null)
            {
                return false;
            }
            SettingFromBytes(buff, obj);

            if (DeviceSettingManager.Singleton.VersionCompare("5.0", obj.Version))
            {
                obj.BaudrateList = GetBaudrateList();
                obj.ParityList = GetParityList();
                obj.StopBitList = GetStopbitList();
                obj.DataBitList = GetDatabitList();
            }

            return true;
        }

        /// <summary>
        /// Each Read call advances index by the bytes it consumed, so the read order here must
        /// match the write order in SettingToBytes exactly; one misplaced read shifts every later
        /// field.
        /// </summary>
        private void SettingFromBytes(byte[] data, BaseDeviceObject obj)
        {
            int index = 0;

            #region  固件5.0格式

            NetWorkParameters netObj = new NetWorkParameters();
            netObj.UseStaticIP = DeviceDataParse.ReadInt32(data, ref index);  //DHCP开关
            netObj.IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            netObj.IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            netObj.IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            netObj.IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            netObj.CanSetKeeplive = true;
            // Keepalive switch, pack type, time and pack length are each stored as 32-bit fields;
            // the length is cut to 16 bits before it is widened to uint.
            netObj.KeepliveSwitch = (ushort)DeviceDataParse.ReadInt32(data, ref index, false);
            netObj.KeepPackType = (ushort)DeviceDataParse.ReadInt32(data, ref index, false);
            netObj.KeepliveTime = (uint)DeviceDataParse.ReadInt32(data, ref index, false);
            netObj.KeepPackLen = (uint)(ushort)DeviceDataParse.ReadInt32(data, ref index, false);
            int maxLen = 40;
            // The keepalive pack always takes 40 bytes in the buffer, and only the first
            // KeepPackLen of them are used, capped at 40. Type 0 renders them as space-separated
            // hex (bytes 0x0A, 0xFF become "0A FF"), and any other type renders them as ASCII
            // text.
            byte[] temp = DeviceDataParse.ReadBytes(data, ref index, maxLen);
            if (netObj.KeepPackLen < maxLen)
            {
                maxLen = (int)netObj.KeepPackLen;
            }
            if (netObj.KeepPackType == 0)
            {
                netObj.KeeplivePack = BitConverter.ToString(temp, 0, maxLen).Replace("-", " ");
            }
            else
            {
                netObj.KeeplivePack = Encoding.ASCII.GetString(temp, 0, maxLen);
            }
            obj.NetWorkList[0] = netObj;

            // Sockets per port, e.g. 8 sockets over 2 ports gives 4, so port 1 fills SocketList[4]
            // to SocketList[7]; integer division leaves any remainder sockets unfilled.
            int scount = obj.SocketList.Length / obj.ComList.Length;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                ComParameters com = new ComParameters();
                com.ComIndex = i;
                com.Baudrate = DeviceDataParse.ReadInt32(data, ref index);
                com.Databit = DeviceDataParse.ReadInt32(data, ref index);
                com.Parity = DeviceDataParse.ReadInt32(data, ref index);
                com.Stopbit = DeviceDataParse.ReadInt32(data, ref index);
                com.FlowCtrl = DeviceDataParse.ReadInt32(data, ref index);
                com.IntervalTimeout = (uint)DeviceDataParse.ReadInt32(data, ref index);
                com.MaxFrameLength = (uint)DeviceDataParse.ReadInt32(data, ref index);
                // The 16 bytes between MaxFrameLength and WorkMode are skipped here;
                // SettingToBytes writes them as zeros.
                index += 16;
                com.WorkMode = DeviceDataParse.ReadInt32(data, ref index);

                // Work mode, local port and the use flag are stored once per port and copied into
                // every socket of that port. The stored flag is inverted, so a stored 0 gives
                // UseSocket 1 and any nonzero value gives 0.
                int workMode = DeviceDataParse.ReadInt32(data, ref index);
                int localPort = DeviceDataParse.ReadInt32(data, ref index);
                int useSocket = Convert.ToInt32(!(Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref index))));
                for (int j = 0; j < scount; j++)
                {
                    SocketParameters sobj = new SocketParameters();
                    sobj.ComIndex = i;
                    sobj.WorkMode = workMode;
                    sobj.LocalPort = localPort;
                    sobj.UseSocket = useSocket;

                    // Each socket entry is a 64-byte peer name field followed by a 32-bit peer
                    // port.
                    sobj.PeerName = DeviceDataParse.ReadString(data, ref index, 64);
                    sobj.PeerPort = DeviceDataParse.ReadInt32(data, ref index);

                    obj.SocketList[i * scount + j] = sobj;
                }

                com.ComForwardingMode = DeviceDataParse.ReadInt32(data, ref index);
                com.RegisterSwitch = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref index));
                com.RegisterType = DeviceDataParse.ReadInt32(data, ref index);
                com.RegisterLength = DeviceDataParse.ReadInt32(data, ref index);
                // The register data uses the same 40-byte field and the same hex-or-ASCII rule as
                // the keepalive pack, keyed by RegisterType and capped by RegisterLength.
                maxLen = 40;
                temp = DeviceDataParse.ReadBytes(data, ref index, maxLen);
                if (com.RegisterLength < maxLen)
                {
                    maxLen = com.RegisterLength;
                }
                if (com.RegisterType == 0)
                {
                    com.RegisterData = BitConverter.ToString(temp, 0, maxLen).Replace("-", " ");
                }
                else
                {
                    com.RegisterData = Encoding.ASCII.GetString(temp, 0, maxLen);
                }

                obj.ComList[i] = com;
            }

            #endregion
        }

        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }

            byte[] buff = SettingToBytes(obj);
            // Returns the send result unchanged; the object itself is not modified.
            return SetC2000SettingV2(obj.MAC, buff, 2000, -1, true, 4);
        }

        /// <summary>
        /// Writes fields in the order SettingFromBytes reads them; only NetWorkList[0] is written
        /// for the network part.
        /// </summary>
        private byte[] SettingToBytes(BaseDeviceObject obj)
        {
            List<byte> buff = new List<byte>();

            #region  固件5.0格式

            buff.AddRange(obj.NetWorkList[0].UseStaticIP.ObjectToBytes(FieldType.Int32));  //DHCP开关
            buff.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPAddr));
            buff.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPNetMask));
            buff.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPGateway));
            buff.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPDnsServer));
            buff.AddRange(obj.NetWorkList[0].KeepliveSwitch.ObjectToBytes(FieldType.Int32));
            buff.AddRange(obj.NetWorkList[0].KeepPackType.ObjectToBytes(FieldType.Int32));
            buff.AddRange(obj.NetWorkList[0].KeepliveTime.ObjectToBytes(FieldType.Int32));
            // The pack is converted using its type and cut to 40 bytes if longer. The written
            // length is that converted byte count (at most 40), not the KeepPackLen property, and
            // it is followed by the zero-padded 40-byte field.
            byte[] keepPack = new byte[40];
            byte[] temp = BaseDeviceObject.KeepliveToBytes((int)obj.NetWorkList[0].KeepPackType, obj.NetWorkList[0].KeeplivePack);
            int keepLen = temp.Length;
            if (keepLen > keepPack.Length)
            {
                keepLen = keepPack.Length;
            }
            Array.Copy(temp, keepPack, keepLen);
            buff.AddRange(keepLen.ObjectToBytes(FieldType.Int32));
            buff.AddRange(keepPack);

            // Values the device stores once per port (work mode, local port, inverted use flag)
            // come from the first socket of each port's slice, index i * scount; the same fields
            // on the port's other sockets are not written.
            int scount = obj.SocketList.Length / obj.ComList.Length;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                buff.AddRange(obj.ComList[i].Baudrate.ObjectToBytes(FieldType.Int32));
                buff.AddRange(obj.ComList[i].Databit.ObjectToBytes(FieldType.Int32));
                buff.AddRange(obj.ComList[i].Parity.ObjectToBytes(FieldType.Int32));
                buff.AddRange(obj.ComList[i].Stopbit.ObjectToBytes(FieldType.Int32));
                buff.AddRange(obj.ComList[i].FlowCtrl.ObjectToBytes(FieldType.Int32));
                buff.AddRange(obj.ComList[i].IntervalTimeout.ObjectToBytes(FieldType.UInt32));
                buff.AddRange(obj.ComList[i].MaxFrameLength.ObjectToBytes(FieldType.UInt32));
                // Zero bytes that fill the 16-byte gap skipped when reading.
                buff.AddRange(new byte[16]);
                buff.AddRange(obj.ComList[i].WorkMode.ObjectToBytes(FieldType.Int32));
                buff.AddRange(obj.SocketList[i * scount].WorkMode.ObjectToBytes(FieldType.Int32));
                buff.AddRange(obj.SocketList[i * scount].LocalPort.ObjectToBytes(FieldType.Int32));
                // Inverts UseSocket back to its stored form, undoing the inversion applied in
                // SettingFromBytes.
                buff.AddRange(Convert.ToInt32(!(Convert.ToBoolean(obj.SocketList[i * scount].UseSocket))).ObjectToBytes(FieldType.Int32));
                for (int j = 0; j < scount; j++)
                {
                    buff.AddRange(obj.SocketList[i * scount + j].PeerName.ObjectToBytes(FieldType.String, 64));
                    buff.AddRange(obj.SocketList[i * scount + j].PeerPort.ObjectToBytes(FieldType.Int32));
                }
                buff.AddRange(Convert.ToInt32(obj.ComList[i].ComForwardingMode).ObjectToBytes(FieldType.Int32));
                buff.AddRange(Convert.ToInt32(obj.ComList[i].RegisterSwitch).ObjectToBytes(FieldType.Int32));
                buff.AddRange(obj.ComList[i].RegisterType.ObjectToBytes(FieldType.Int32));

                // A fresh zeroed 40-byte field per port, filled with the same length-then-40-bytes
                // encoding as the keepalive pack.
                keepPack = new byte[40];
                temp = BaseDeviceObject.RegisterToBytes(obj.ComList[i].RegisterType, obj.ComList[i].RegisterData);
                keepLen = temp.Length;
                if (keepLen > keepPack.Length)
                {
                    keepLen = keepPack.Length;
                }
                Array.Copy(temp, keepPack, keepLen);
                buff.AddRange(keepLen.ObjectToBytes(FieldType.Int32));
                buff.AddRange(keepPack);
            }
            #endregion

            return buff.ToArray();
        }

        /// <summary>
        /// The status layout differs from the settings layout. It holds four IP fields with no DHCP
        /// or keepalive data, and each port has an extra FlowCtrlStatus and no local port. Each
        /// socket has a connection flag, a 4-byte peer IP and a port. Parsing replaces
        /// NetWorkList[0], every ComList entry and each socket in the slices it covers.
        /// </summary>
        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            try
            {
                byte[] buff = GetC2000StatusData(obj.MAC, StatusDataLength, 1000, null, -1);
                // A null buffer or any length other than 132 returns false before anything in obj
                // is changed.
                if (buff == null || buff.Length != StatusDataLength)
                {
                    return false;
                }
                int index = 0;

                #region 固件4.0格式

                NetWorkParameters netObj = new NetWorkParameters();
                netObj.IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(buff, ref index, false));
                netObj.IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(buff, ref index, false));
                netObj.IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(buff, ref index, false));
                netObj.IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(buff, ref index, false));
                obj.NetWorkList[0] = netObj;
                int scount = obj.SocketList.Length / obj.ComList.Length;
                for (int i = 0; i < obj.ComList.Length; i++)
                {
                    // Each new object is stored in its list before it is filled. If parsing throws
                    // midway, the exception is caught, the lists keep partly filled entries, and
                    // the method still returns true.
                    ComParameters com = new ComParameters();
                    com.ComIndex = i;
                    obj.ComList[i] = com;

                    com.Baudrate = DeviceDataParse.ReadInt32(buff, ref index);
                    com.Databit = DeviceDataParse.ReadInt32(buff, ref index);
                    com.Parity = DeviceDataParse.ReadInt32(buff, ref index);
                    com.Stopbit = DeviceDataParse.ReadInt32(buff, ref index);
                    com.FlowCtrl = DeviceDataParse.ReadInt32(buff, ref index);
                    com.FlowCtrlStatus = DeviceDataParse.ReadInt32(buff, ref index);
                    com.IntervalTimeout = (uint)DeviceDataParse.ReadInt32(buff, ref index);
                    com.MaxFrameLength = (uint)DeviceDataParse.ReadInt32(buff, ref index);
                    com.WorkMode = DeviceDataParse.ReadInt32(buff, ref index);

                    int workMode = DeviceDataParse.ReadInt32(buff, ref index);
                    int useSocket = Convert.ToInt32(!(Convert.ToBoolean(DeviceDataParse.ReadInt32(buff, ref index))));
                    for (int j = 0; j < scount; j++)
                    {
                        SocketParameters sobj = new SocketParameters();
                        sobj.ComIndex = i;
                        obj.SocketList[i * scount + j] = sobj;
                        sobj.WorkMode = workMode;
                        // The status block carries no local port, so it is set to 0.
                        sobj.LocalPort = 0;
                        sobj.UseSocket = useSocket;

                        int status = DeviceDataParse.ReadInt32(buff, ref index);
                        // Only a status of exactly 1 shows the connected text; every other value
                        // shows the not-connected text in the current language.
                        sobj.ConnectionStatus = (status == 1) ? MultiLanguageHelper.GetMultiLanguage("Common.Connected") : MultiLanguageHelper.GetMultiLanguage("Common.NotConnected");

                        // Unlike in the settings layout, the peer here is a 4-byte IP address
                        // converted to dotted text, not a 64-byte name.
                        sobj.PeerName = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(buff, ref index, false));
                        sobj.PeerPort = DeviceDataParse.ReadInt32(buff, ref index);
                    }
                }
                #endregion
            }
            catch (Exception)
            {

            }


            return true;
        }

        #region 设备参数信息

        /// <summary>
        /// The key is the value stored in the settings, and the string is the text shown for it.
        /// </summary>
        private List<KeyValuePair<int, string>> GetBaudrateList()
        {
            return new List<KeyValuePair<int, string>> 
            {
                new KeyValuePair<int, string>(2400,"2400"),
                new KeyValuePair<int, string>(4800,"4800"),
                new KeyValuePair<int, string>(9600,"9600"),
                new KeyValuePair<int, string>(19200,"19200"),
                new KeyValuePair<int, string>(28800,"28800"),
                new KeyValuePair<int, string>(38400,"38400"),
                new KeyValuePair<int, string>(57600,"57600"),
                new KeyValuePair<int, string>(115200,"115200")
            };
        }

        /// <summary>
        /// Parity codes 0, 1 and 2 map to the localized texts for none, odd and even.
        /// </summary>
        private List<KeyValuePair<int, string>> GetParityList()
        {
            return new List<KeyValuePair<int, string>> 
            {
                new KeyValuePair<int, string>(0,MultiLanguageHelper.GetMultiLanguage("Common.No")),
                new KeyValuePair<int, string>(1,MultiLanguageHelper.GetMultiLanguage("Common.OddCheck")),
                new KeyValuePair<int, string>(2,MultiLanguageHelper.GetMultiLanguage("Common.EvenCheck"))
            };
        }

        /// <summary>
        /// The key is a code, not the bit count: 1, 2 and 3 stand for 1, 1.5 and 2 stop bits.
        /// </summary>
        private List<KeyValuePair<int, string>> GetStopbitList()
        {
            return new List<KeyValuePair<int, string>> 
            {
                new KeyValuePair<int, string>(1,"1"),
                new KeyValuePair<int, string>(2,"1.5"),
                new KeyValuePair<int, string>(3,"2")
            };
        }

        /// <summary>
        /// A single choice, so only 8 data bits can be selected.
        /// </summary>
        private List<KeyValuePair<int, string>> GetDatabitList()
        {
            return new List<KeyValuePair<int, string>> 
            {
                new KeyValuePair<int, string>(8,"8")
            };
        }

        #endregion
    }
}
