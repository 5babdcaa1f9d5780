/*
 * Reads, writes and polls the settings and live status of one device model, identified by its MAC
 * address, through the base class's C2000 index calls. Channel 0 carries the network block and
 * channel n (1-based) carries serial port n-1. Each port also owns six socket entries in
 * SocketList at positions port*6 to port*6+5. The byte layouts built by the ToBytes methods mirror
 * those parsed by the FromBytes methods field for field. GetParam therefore needs to run first, so
 * that ComList, SocketList and ExtParamVisible are filled before SetParam serialises them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LanraBex.Entity;
using LanraBex.Windows.Common;
using System.Windows;

namespace LanraBex.Windows.Setting
{
    /// <summary>
    /// T1N800/T1V800/T2N400/T2V400/T4N400/T4V400
    /// </summary>
    public class B1SHE0401CB6Handler : BaseSettingHandler
    {
        public B1SHE0401CB6Handler()
        {
            // These lengths are kept on the base class; the reads and writes in this class use
            // their own literal lengths instead.
            ModelId = 4371;
            this.SettingDataLength = 472;
            this.StatusDataLength = 132;
        }

        #region GetParam

        /// <summary>
        /// Fills obj from the device and returns false on a null obj, on any null reply or on any
        /// reply of unexpected length, which can leave obj partly updated.
        /// </summary>
        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            // 获取第1个串口前的消息内容
            int length = 80;
            // The 80 bytes are a 4-byte header, UseStaticIP, four IP words, keep-alive switch,
            // type, time and length (4 bytes each), plus a 40-byte keep-alive buffer: 4+4+16+16+40
            // = 80.
            byte[] data = GetC2000SettingByIndex(obj.MAC, length, 0, 2000, 0);
            if (data == null || data.Length != length)
            {
                return false;
            }
            NetParamFromBytes(data, obj);

            // 获取各个串口的内容
            // 由于网关所带的串口数量不一样，每个信息的网关串口数据占用的空间数是一样的，所以用这个循环就能适当所有网关
            length = 532;

            // Per-port records are 532 bytes, or 544 when VersionCompare returns true for this
            // version string; ComParamFromBytes keys its extra three fields off that length.
            if (DeviceSettingManager.Singleton.VersionCompare("4.0.69.0", obj.Version)) // 1.0.69更改创造协议中的参数
            {
                length = 544;
            }
            for (int com = 0; com < obj.ComList.Length; com++)
            {
                // Each port gets up to three tries. A reply whose leading channel number does not
                // match the port waits 200 ms and retries. After three mismatches the loop moves
                // on without failing, leaving that port's entries as they were.
                for (int times = 0; times < 3; times++)
                {
                    data = GetC2000SettingByIndex(obj.MAC, length, com + 1, 2000, 0);
                    if (data == null || data.Length != length)
                    {
                        return false;
                    }
                    int index = 0;
                    // The first Int32 of a port record echoes the channel requested (com + 1);
                    // ComParamToBytes writes the same value when saving.
                    int number = DeviceDataParse.ReadInt32(data, ref index, true);
                    if (number == com + 1)
                    {
                        ComParamFromBytes(data, obj, com);
                        break;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(200);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Replaces NetWorkList[0] with a fresh object, so any field not parsed here is reset to
        /// its default. Parsing starts at index 4 to skip the record header.
        /// </summary>
        private void NetParamFromBytes(byte[] data, BaseDeviceObject obj)
        {
            int index = 4;

            obj.NetWorkList[0] = new NetWorkParameters();
            obj.NetWorkList[0].UseStaticIP = DeviceDataParse.ReadInt32(data, ref index, false);
            obj.NetWorkList[0].IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            obj.NetWorkList[0].IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            obj.NetWorkList[0].IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            obj.NetWorkList[0].IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            obj.NetWorkList[0].CanSetKeeplive = true;
            obj.NetWorkList[0].KeepliveSwitch = (UInt16)DeviceDataParse.ReadInt32(data, ref index, true); // 1.0.70更改保活报文类型为2字节
            obj.NetWorkList[0].KeepPackType = (UInt16)DeviceDataParse.ReadInt32(data, ref index, true);
            obj.NetWorkList[0].KeepliveTime = DeviceDataParse.ReadUInt32(data, ref index, true);
            obj.NetWorkList[0].KeepPackLen = DeviceDataParse.ReadUInt32(data, ref index, true);
            // Only min(KeepPackLen, 40) bytes are taken as the keep-alive payload, so a length of
            // 12 yields 12 bytes rendered as hex or ASCII. Any trailing buffer bytes are not
            // consumed.
            int length = 40;
            if (obj.NetWorkList[0].KeepPackLen < length)
            {
                length = (int)obj.NetWorkList[0].KeepPackLen;
            }
            byte[] kp = DeviceDataParse.ReadBytes(data, ref index, length);
            // Type 0 shows the payload as space-separated hex (for example "01 A2"); any other
            // type decodes it as ASCII text.
            if (obj.NetWorkList[0].KeepPackType == 0) // 1.0.70更改保活报文类型
            {
                obj.NetWorkList[0].KeeplivePack = BitConverter.ToString(kp).Replace("-", " ");
            }
            else
            {
                obj.NetWorkList[0].KeeplivePack = Encoding.ASCII.GetString(kp);
            }
        }

        /// <summary>
        /// Rebuilds ComList[comIndex] and the port's six SocketList entries from a 532- or 544-byte
        /// record. SocketList must hold at least 6 × ComList.Length entries. Offsets: header 4,
        /// seven serial fields 28, 16 skipped bytes, WorkMode, shared socket fields 12, six sockets
        /// of 68, five Int32 fields 20, register buffer 40 = 532.
        /// </summary>
        private void ComParamFromBytes(byte[] data, BaseDeviceObject obj, int comIndex)
        {
            int index = 4;
            obj.ComList[comIndex] = new ComParameters();
            ComParameters com = obj.ComList[comIndex];
            com.ComIndex = comIndex;
            com.Baudrate = DeviceDataParse.ReadInt32(data, ref index, true);
            com.Databit = DeviceDataParse.ReadInt32(data, ref index, true);
            com.Parity = DeviceDataParse.ReadInt32(data, ref index, true);
            com.Stopbit = DeviceDataParse.ReadInt32(data, ref index, true);
            com.FlowCtrl = DeviceDataParse.ReadInt32(data, ref index, true);
            com.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref index, true);
            com.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref index, true);
            // Skips 16 reserved bytes that ComParamToBytes writes back as four zero UInt32 values.
            index += 16;

            com.WorkMode = DeviceDataParse.ReadInt32(data, ref index, true);
            // The work mode, local port and socket flag appear once per port but are copied into
            // all six sockets; only socket 0's values are written back.
            int workmode = DeviceDataParse.ReadInt32(data, ref index, true);
            int localport = DeviceDataParse.ReadInt32(data, ref index, true);
            // The device stores this flag with the opposite sense, so nonzero becomes UseSocket 0
            // and zero becomes 1; ComParamToBytes inverts it again.
            int useSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref index, true)));

            for (int i = 0; i < 6; i++)
            {
                // For example, comIndex 2 fills sockets 12 through 17.
                int socketID = comIndex * 6 + i;
                obj.SocketList[socketID] = new SocketParameters();
                SocketParameters socket = obj.SocketList[socketID];
                socket.ComIndex = comIndex;
                socket.WorkMode = workmode;
                socket.LocalPort = localport;
                socket.UseSocket = useSocket;
                socket.PeerName = DeviceDataParse.ReadString(data, ref index, 64);
                socket.PeerPort = DeviceDataParse.ReadInt32(data, ref index, true);
            }
            com.ComForwardingMode = DeviceDataParse.ReadInt32(data, ref index, true);
            com.DataCache = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref index, true)); // 使用缓存
            com.DataCacheVisibility = Visibility.Visible;
            com.RegisterSwitch = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref index, true));
            com.RegisterType = DeviceDataParse.ReadInt32(data, ref index, true); // 将打孔的协议格式
            com.RegisterLength = DeviceDataParse.ReadInt32(data, ref index, true); // 将打孔的协议长度
            int length = 40; // 数据缓存区长度
            // The full 40-byte buffer is always consumed so the extended fields that follow stay
            // aligned. RegisterLength only limits how much of it is displayed.
            byte[] kp = DeviceDataParse.ReadBytes(data, ref index, length);

            if (com.RegisterLength < length) // 数据长度比协议长度短，避免乱码，只显示有效数据
            {
                length = com.RegisterLength;
            }
            if (com.RegisterType == 0)
            {
                com.RegisterData = BitConverter.ToString(kp, 0, length).Replace("-", " ");
            }
            else
            {
                com.RegisterData = Encoding.ASCII.GetString(kp, 0, length);
            }
            // 1.0.69更改创造协议中的参数
            if (data.Length >= 544)
            {
                com.ExtParamVisible = Visibility.Visible;
                com.HeadTimeOut = DeviceDataParse.ReadInt32(data, ref index, true);
                com.AliveTime = DeviceDataParse.ReadInt32(data, ref index, true);
                com.CacheValidTime = DeviceDataParse.ReadInt32(data, ref index, true);
            }
        }

        #endregion

        #region SetParam

        /// <summary>
        /// Writes channel 0 first and then each port in order. The last port's write passes reboot
        /// true, so the reboot request is sent only once, after all settings. A failed write stops
        /// the loop and returns false; with no ports, the reboot flag is never set.
        /// </summary>
        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            // 设置C2000的前80个字节
            byte[] data = NetParamToBytes(obj);
            bool value = SetC2000SettingByIndex(obj.MAC, data, 0, 2000, 0, false);
            if (!value)
            {
                return false;
            }
            // 设置各串口的参数
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                bool reboot = (i == obj.ComList.Length - 1);
                data = ComParamToBytes(obj, i);
                value = SetC2000SettingByIndex(obj.MAC, data, i + 1, 2000, 0, reboot);
                if (!value)
                {
                    break;
                }
            }
            return value;
        }

        /// <summary>
        /// Produces the same 80-byte layout GetParam reads, with a zero header. The keep-alive
        /// payload is truncated to 40 bytes, zero-padded, and preceded by its real length, which
        /// becomes KeepPackLen on the next read.
        /// </summary>
        private byte[] NetParamToBytes(BaseDeviceObject obj)
        {
            List<byte> list = new List<byte>();

            list.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.Int32, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].UseStaticIP, FieldType.Int32, false));
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPAddr));
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPNetMask));
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPGateway));
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPDnsServer));
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveSwitch, FieldType.Int32, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepPackType, FieldType.Int32, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveTime, FieldType.Int32, true));

            byte[] temp = new byte[40];
            // The payload is rebuilt from the displayed text according to KeepPackType, the
            // inverse of the hex or ASCII rendering in NetParamFromBytes.
            byte[] kp = BaseDeviceObject.KeepliveToBytes(obj.NetWorkList[0].KeepPackType, obj.NetWorkList[0].KeeplivePack);
            int paramLength = kp.Length;
            if (paramLength > temp.Length)
            {
                paramLength = temp.Length;
            }
            Array.Copy(kp, temp, paramLength);
            list.AddRange(DeviceDataParse.ObjectToBytes(paramLength, FieldType.Int32, true));
            list.AddRange(temp);

            return list.ToArray();
        }

        /// <summary>
        /// Produces the 532-byte port record, or 544 bytes when ExtParamVisible is Visible. It
        /// reads SocketList entries comIndex*6 to comIndex*6+5, which must already exist.
        /// </summary>
        private byte[] ComParamToBytes(BaseDeviceObject obj, int comIndex)
        {
            List<byte> list = new List<byte>();

            list.AddRange(DeviceDataParse.ObjectToBytes(comIndex + 1, FieldType.Int32, true));
            ComParameters com = obj.ComList[comIndex];
            list.AddRange(DeviceDataParse.ObjectToBytes(com.Baudrate, FieldType.Int32, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(com.Databit, FieldType.Int32, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(com.Parity, FieldType.Int32, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(com.Stopbit, FieldType.Int32, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(com.FlowCtrl, FieldType.Int32, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(com.IntervalTimeout, FieldType.UInt32, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(com.MaxFrameLength, FieldType.UInt32, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UInt32, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UInt32, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UInt32, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UInt32, true));

            list.AddRange(DeviceDataParse.ObjectToBytes(com.WorkMode, FieldType.Int32, true));

            for (int i = 0; i < 6; i++)
            {
                int socketID = comIndex * 6 + i;
                SocketParameters socket = obj.SocketList[socketID];
                // The shared work mode, local port and inverted socket flag are emitted once,
                // ahead of the first socket, matching the single copy ComParamFromBytes reads.
                if (i == 0)
                {
                    list.AddRange(DeviceDataParse.ObjectToBytes(socket.WorkMode, FieldType.Int32, true));
                    list.AddRange(DeviceDataParse.ObjectToBytes(socket.LocalPort, FieldType.Int32, true));
                    list.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(socket.UseSocket)), FieldType.Int32, true));
                }
                list.AddRange(DeviceDataParse.StringToBytes(socket.PeerName, 64, true));
                list.AddRange(DeviceDataParse.ObjectToBytes(socket.PeerPort, FieldType.Int32, true));
            }
            list.AddRange(DeviceDataParse.ObjectToBytes(com.ComForwardingMode, FieldType.Int32, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(com.DataCache), FieldType.Int32, true)); // 使用缓存
            list.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(com.RegisterSwitch), FieldType.Int32, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(com.RegisterType, FieldType.Int32, true)); // 将打孔的协议格式

            // As with the keep-alive buffer, the register data is cut to 40 bytes and zero-padded,
            // and its real length is written before it.
            byte[] temp = new byte[40];
            byte[] register = BaseDeviceObject.RegisterToBytes(com.RegisterType, com.RegisterData);
            int paramLength = register.Length;
            if (paramLength > temp.Length)
            {
                paramLength = temp.Length;
            }
            Array.Copy(register, temp, paramLength);

            list.AddRange(DeviceDataParse.ObjectToBytes(paramLength, FieldType.Int32, true));
            list.AddRange(temp);

            // 1.0.69更改创造协议中的参数
            if (com.ExtParamVisible == Visibility.Visible)
            {
                list.AddRange(DeviceDataParse.ObjectToBytes(com.HeadTimeOut, FieldType.Int32, true));
                list.AddRange(DeviceDataParse.ObjectToBytes(com.AliveTime, FieldType.Int32, true));
                list.AddRange(DeviceDataParse.ObjectToBytes(com.CacheValidTime, FieldType.Int32, true));
            }

            return list.ToArray();
        }

        #endregion

        #region GetStatusParam

        /// <summary>
        /// A status request is just the 4-byte channel number: 0 for the network block, n for port
        /// n-1.
        /// </summary>
        private byte[] GetRequestData(int index)
        {
            byte[] data = DeviceDataParse.ObjectToBytes(index, FieldType.Int32, true);
            return data;
        }

        /// <summary>
        /// Status polling mirrors GetParam but makes one attempt per port with no channel check,
        /// and pauses 10 ms between ports. Any null or wrong-length reply returns false.
        /// </summary>
        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            // 获取网络状态的数据
            int length = 20;
            byte[] data = GetC2000StatusData(obj.MAC, length, 2000, GetRequestData(0), 0);
            if (data == null || data.Length != length)
            {
                return false;
            }
            NetStatusParamFromBytes(data, obj);

            // 获取各个串口的内容
            // 由于网关所带的串口数量不一样，每个信息的网关串口数据占用的空间数是一样的，所以用这个循环就能适当所有网关
            length = 120;
            if (DeviceSettingManager.Singleton.VersionCompare("4.0.75.0", obj.Version))
            {
                length = 124;
            }
            for (int com = 0; com < obj.ComList.Length; com++)
            {
                data = GetC2000StatusData(obj.MAC, length, 2000, GetRequestData(com + 1), 0);
                if (data == null || data.Length != length)
                {
                    return false;
                }
                ComStatusParamFromBytes(data, obj, com);
                System.Threading.Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>
        /// Replaces NetWorkList[0], so static-IP and keep-alive settings loaded by GetParam are
        /// cleared by a status poll.
        /// </summary>
        private void NetStatusParamFromBytes(byte[] data, BaseDeviceObject obj)
        {
            int index = 4;

            obj.NetWorkList[0] = new NetWorkParameters();
            obj.NetWorkList[0].IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            obj.NetWorkList[0].IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            obj.NetWorkList[0].IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            obj.NetWorkList[0].IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
        }

        /// <summary>
        /// Overwrites the same ComList and SocketList entries GetParam fills, so a status poll
        /// replaces the loaded settings for each port. Layout: header 4, ten Int32 fields 40,
        /// optional local port 4, socket flag 4, six sockets of 12 = 120 or 124.
        /// </summary>
        private void ComStatusParamFromBytes(byte[] data, BaseDeviceObject obj, int comIndex)
        {
            int index = 4;
            obj.ComList[comIndex] = new ComParameters();
            ComParameters com = obj.ComList[comIndex];
            com.ComIndex = comIndex;
            com.Baudrate = DeviceDataParse.ReadInt32(data, ref index, true);
            com.Databit = DeviceDataParse.ReadInt32(data, ref index, true);
            com.Parity = DeviceDataParse.ReadInt32(data, ref index, true);
            com.Stopbit = DeviceDataParse.ReadInt32(data, ref index, true);
            com.FlowCtrl = DeviceDataParse.ReadInt32(data, ref index, true);
            com.FlowCtrlStatus = DeviceDataParse.ReadInt32(data, ref index, true);
            com.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref index, true);
            com.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref index, true);
            com.WorkMode = DeviceDataParse.ReadInt32(data, ref index, true);
            int workmode = DeviceDataParse.ReadInt32(data, ref index, true);

            int localport = 0;
            // In a 120-byte record there is no local-port field, so LocalPort stays 0 and the
            // following reads start 4 bytes earlier.
            if (data.Length >= 124)
            {
                localport = DeviceDataParse.ReadInt32(data, ref index, true);
            }
            int useSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref index, true)));
            for (int i = 0; i < 6; i++)
            {
                int socketID = comIndex * 6 + i;
                obj.SocketList[socketID] = new SocketParameters();
                SocketParameters socket = obj.SocketList[socketID];
                socket.ComIndex = comIndex;
                socket.WorkMode = workmode;
                socket.LocalPort = localport;
                socket.UseSocket = useSocket;
                int connectStatus = DeviceDataParse.ReadInt32(data, ref index, true);
                // Only a status of 1 shows as connected; every other value shows the not-connected
                // text from the language resources.
                socket.ConnectionStatus = connectStatus == 1 ? WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.Connected") : WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.NotConnected"); 
                // In status records the peer is a 4-byte IPv4 word rather than the 64-byte name
                // used in settings records, so PeerName holds a dotted address here.
                socket.PeerName = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
                socket.PeerPort = DeviceDataParse.ReadInt32(data, ref index, true);
            }
        }

        #endregion
    }
}
