/*
 * Reads and writes a device's network settings and per-port serial settings through
 * index-addressed frames, and reads its live status the same way. Index 0 carries the network
 * frame and index n+1 carries serial port n. Every frame begins with that index as a 4-byte word,
 * which each parser skips by starting at offset 4. The Get methods fetch fixed-length frames and
 * pass them to the FromBytes parsers, which rebuild entries of obj.NetWorkList, obj.ComList and
 * obj.SocketList in place. SetDeviceParam runs the ToBytes builders, which lay the fields out in
 * the order the parsers read them. Sockets are stored flat, with SocketList.Length /
 * ComList.Length per port, so both arrays must be sized before any call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Entity;

namespace LanraBex.Windows.Setting
{
    /// <summary>
    /// 多串口连接功能
    /// </summary>
    public class MultipleSerialConnectHandler : BaseSettingHandler
    {
        #region 完整功能支持

        /// <summary>
        /// 获取设备配置参数
        /// </summary>
        /// <param name="obj">设备对象</param>
        /// <returns>成功/失败</returns>
        public bool GetDeviceParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            // 获取网络配置信息
            int len = 4 + (4 * 5) + (4 * 4) + 40;
            // The network frame is 80 bytes: the 4-byte index word, 20 for the static-IP flag and
            // four IPv4 words, 16 for four keepalive words and 40 for the keepalive payload. A
            // reply of any other length fails the call before any port is read.
            byte[] data = GetC2000SettingByIndex(obj.MAC, len, 0, 2000, 0);
            if (data == null || data.Length != len)
            {
                return false;
            }
            NetParamFromBytes(data, obj);

            // 获取串口配置信息
            len = 4 + (4 * 7) + 16 + (4 * 4) + (64 + 4) * 6 + (4 * 5) + 40 + (4 * 3);
            // Each port frame is 544 bytes: 4 index, 28 for seven line settings, 16 reserved, 16
            // for the mode word and three shared socket words, 6 × 68 peer entries, 20 for the
            // forwarding, cache and register words, 40 register payload and 12 for three extension
            // words. The size assumes six socket channels per port.
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                // Each port gets up to three attempts. A reply of the wrong length aborts the
                // whole read at once, but a reply whose leading index is not i+1 is discarded and
                // requested again.
                for (int j = 0; j < 3; j++)
                {
                    data = GetC2000SettingByIndex(obj.MAC, len, i + 1, 2000, 0);
                    if (data == null || data.Length != len)
                    {
                        return false;
                    }
                    //串口读取的时候也可能存在读取到串口1数据后多读一次该错误，不能直接return false，先循环3次处理，状态不对弹出错误对话框
                    int offset = 0;
                    int rspComIndex = DeviceDataParse.ReadInt32(data, ref offset);
                    // If all three replies carry another port's index, ComList[i] is not rebuilt
                    // and the loop moves on to the next port without failing.
                    if (rspComIndex == i + 1)
                    {
                        ComParamFromBytes(data, obj, i);
                        break;
                    }
                    else
                    {
                        // Waits 200 ms before the next attempt for the same port.
                        System.Threading.Thread.Sleep(200);
                    }
                }
            }
            // The forwarding-mode choices are attached only after the network frame and every port
            // request have returned a reply of the right length.
            obj.ComForwardingModeList = GetComForwardingModeList();
            return true;
        }
        
        /// <summary>
        /// 解析网络通信参数
        /// </summary>
        /// <param name="data">数据</param>
        /// <param name="obj">设备对象</param>
        private void NetParamFromBytes(byte[] data, BaseDeviceObject obj)
        {
            //部分参数需转换成字串，反映数值的字必须是数值类型，不能是对应列表的字符串，这部分参数以数值基础属性表示
            int offset = 4;
            // A fresh NetWorkParameters replaces slot 0, so any field this frame does not carry
            // takes whatever a new instance holds.
            obj.NetWorkList[0] = new NetWorkParameters();
            obj.NetWorkList[0].UseStaticIP = DeviceDataParse.ReadInt32(data, ref offset);
            obj.NetWorkList[0].IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset, false));
            obj.NetWorkList[0].IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset, false));
            obj.NetWorkList[0].IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset, false));
            obj.NetWorkList[0].IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset, false));

            // 2000Ⅲ修改
            if (data.Length == 24 + 4 * 4 + 40)
            {
                // 24 + 16 + 40 = 80 is exactly the length GetDeviceParam requires, so a call from
                // there always runs this block and marks keepalive as settable.
                obj.NetWorkList[0].CanSetKeeplive = true;
                obj.NetWorkList[0].KeepliveSwitch = (ushort)DeviceDataParse.ReadInt32(data, ref offset);
                obj.NetWorkList[0].KeepPackType = (ushort)DeviceDataParse.ReadInt32(data, ref offset);
                obj.NetWorkList[0].KeepliveTime = DeviceDataParse.ReadUInt32(data, ref offset);
                obj.NetWorkList[0].KeepPackLen = DeviceDataParse.ReadUInt32(data, ref offset);
                // The stored payload length is clamped to the 40-byte field. For example,
                // KeepPackLen 6 reads 6 bytes and KeepPackLen 100 reads all 40. Offset advances
                // only by the bytes consumed, and the payload is the frame's last field.
                int returnlen = 40;
                if (obj.NetWorkList[0].KeepPackLen < returnlen)
                {
                    returnlen = (int)obj.NetWorkList[0].KeepPackLen;
                }
                byte[] buffer = DeviceDataParse.ReadBytes(data, ref offset, returnlen);
                // Type 0 renders the bytes as space-separated hex, so 0x0A and 0xFF become "0A
                // FF". Any other type decodes them as ASCII text.
                if (obj.NetWorkList[0].KeepPackType == 0)
                {
                    obj.NetWorkList[0].KeeplivePack = BitConverter.ToString(buffer).Replace("-", " ");
                }
                else
                {
                    obj.NetWorkList[0].KeeplivePack = Encoding.ASCII.GetString(buffer);
                }
            }
        }

        /// <summary>
        /// 解析串口通信参数
        /// </summary>
        /// <param name="data">数据</param>
        /// <param name="obj">设备对象</param>
        /// <param name="comIndex">串口编号</param>
        private void ComParamFromBytes(byte[] data, BaseDeviceObject obj, int comIndex)
        {
            // Parsing starts after the index word. A new ComParameters replaces the port's slot,
            // so properties absent from this frame keep a new instance's values.
            int offset = 4;
            obj.ComList[comIndex] = new ComParameters();

            ComParameters com = obj.ComList[comIndex];
            com.ComIndex = comIndex;
            com.Baudrate = DeviceDataParse.ReadInt32(data, ref offset);
            com.Databit = DeviceDataParse.ReadInt32(data, ref offset);
            com.Parity = DeviceDataParse.ReadInt32(data, ref offset);
            com.Stopbit = DeviceDataParse.ReadInt32(data, ref offset);
            com.FlowCtrl = DeviceDataParse.ReadInt32(data, ref offset);
            com.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref offset);
            com.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref offset);
            // Skips the 16 reserved bytes that ComParamToBytes fills with four zero words.
            offset += 16;
            com.WorkMode = DeviceDataParse.ReadInt32(data, ref offset);

            // 根据实际使用情况，socket相关参数为多个socket共用，每次只能一个socket工作
            int workmode = DeviceDataParse.ReadInt32(data, ref offset);
            int localport = DeviceDataParse.ReadInt32(data, ref offset);
            // The device word is inverted: a nonzero value gives UseSocket 0, and zero gives
            // UseSocket 1. ComParamToBytes inverts it back when writing.
            int usesocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref offset)));
            // Channels per port. For example, 12 sockets over 2 ports gives 6.
            int workChannelCount = obj.SocketList.Length / obj.ComList.Length;

            for (int i = 0; i < workChannelCount; i++)
            {
                // Slots are spaced six per port here, so port 1 with six channels fills
                // SocketList[6] to [11]. Each channel copies the shared mode, local port and use
                // flag, then reads its own 64-byte peer name and peer port word.
                int socketIndex = comIndex * 6 + i;
                obj.SocketList[socketIndex] = new SocketParameters();
                SocketParameters socket = obj.SocketList[socketIndex];
                socket.ComIndex = comIndex;
                socket.WorkMode = workmode;
                socket.LocalPort = localport;
                socket.UseSocket = usesocket;
                socket.PeerName = DeviceDataParse.ReadString(data, ref offset, 64);
                socket.PeerPort = DeviceDataParse.ReadInt32(data, ref offset);
            }
            // 2000Ⅲ修改
            if (data.Length >= 4 + (4 * 7) + 16 + (4 * 4) + (64 + 4) * 6 + (4 * 5) + 40 + (4 * 3))
            {
                // This runs for the 544-byte frame that GetDeviceParam requires. With six
                // channels, these five words start at offset 472.
                com.ComForwardingMode = DeviceDataParse.ReadInt32(data, ref offset);
                com.DataCache = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref offset));
                com.DataCacheVisibility = Visibility.Visible;
                com.RegisterSwitch = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref offset));
                com.RegisterType = DeviceDataParse.ReadInt32(data, ref offset);
                com.RegisterLength = DeviceDataParse.ReadInt32(data, ref offset);
                // The whole 40-byte register field is consumed so that offset lands on the
                // extension words. Only RegisterLength bytes of it are decoded, clamped to 0..40.
                // For example, RegisterLength 3 with type 0 formats just the first three bytes as
                // hex.
                int len = 40;
                byte[] buffer = DeviceDataParse.ReadBytes(data, ref offset, len);
                if (com.RegisterLength < len)
                {
                    len = com.RegisterLength;
                }
                // Any exception while formatting is swallowed, which leaves RegisterData as a new
                // instance holds it, and parsing continues with the extension words.
                try
                {
                    if (len < 0)
                    {
                        len = 0;
                    }
                    if (com.RegisterType == 0)
                    {
                        // 16进制字符串
                        com.RegisterData = BitConverter.ToString(buffer, 0, len).Replace("-", " ");
                    }
                    else
                    {
                        // ASCII
                        com.RegisterData = Encoding.ASCII.GetString(buffer, 0, len);
                    }
                }
                catch { }
                // Setting ExtParamVisible makes ComParamToBytes append the three extension words
                // on the next write.
                com.ExtParamVisible = Visibility.Visible;
                com.HeadTimeOut = DeviceDataParse.ReadInt32(data, ref offset);
                com.AliveTime = DeviceDataParse.ReadInt32(data, ref offset);
                com.CacheValidTime = DeviceDataParse.ReadInt32(data, ref offset);
            }
        }
        
        /// <summary>
        /// 设置设备配置参数
        /// </summary>
        /// <param name="obj">设备对象</param>
        /// <returns>成功/失败</returns>
        public bool SetDeviceParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            // 设置网络配置信息
            byte[] data = NetParamToBytes(obj);
            // The network frame is sent first at index 0. If it is rejected, the write stops
            // before any port frame is sent.
            if (!SetC2000SettingByIndex(obj.MAC, data, 0, 2000, 0, false))
            {
                return false;
            }

            // 设置串口配置信息，每个串口单独设置，保存设置
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                data = ComParamToBytes(obj, i);
                // Ports are sent as indices 1..n in order, and the last boolean is true only for
                // the final port. The loop returns false at the first rejected port, so the
                // remaining ports are not sent.
                if (!SetC2000SettingByIndex(obj.MAC, data, i + 1, 2000, 0, i == obj.ComList.Length - 1))
                {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// 生成网络通信参数
        /// </summary>
        /// <param name="obj">设备对象</param>
        /// <returns>设置数据</returns>
        private byte[] NetParamToBytes(BaseDeviceObject obj)
        {
            List<byte> data = new List<byte>();
            // Leading index word 0, matching the header of the network frame read back.
            data.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UINT32, true));
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].UseStaticIP, FieldType.UINT32, true));
            data.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPAddr));
            data.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPNetMask));
            data.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPGateway));
            data.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPDnsServer));
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveSwitch, FieldType.UINT32, true));
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepPackType, FieldType.UINT32, true));
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveTime, FieldType.UINT32, true));
            // The keepalive payload is encoded by its type, truncated to 40 bytes and zero-padded.
            // The length word holds the copied count, in the place the read layout uses for
            // KeepPackLen. For example, a 5-byte payload writes length 5, then the 5 bytes and 35
            // zeros.
            byte[] buffer = new byte[40];
            byte[] data1 = BaseDeviceObject.KeepliveToBytes(obj.NetWorkList[0].KeepPackType, obj.NetWorkList[0].KeeplivePack);
            int len = data1.Length;
            if (len > buffer.Length)
            {
                len = buffer.Length;
            }
            Array.Copy(data1, buffer, len);
            data.AddRange(DeviceDataParse.ObjectToBytes(len, FieldType.UINT32, true));
            data.AddRange(buffer);
            return data.ToArray();
        }

        /// <summary>
        /// 生成串口通信参数及socket
        /// </summary>
        /// <param name="obj">设备对象</param>
        /// <param name="comIndex">串口编号</param>
        /// <returns>设置数据</returns>
        private byte[] ComParamToBytes(BaseDeviceObject obj, int comIndex)
        {
            List<byte> data = new List<byte>();
            // The header word is the 1-based port index that GetDeviceParam checks in replies.
            data.AddRange(DeviceDataParse.ObjectToBytes(comIndex + 1, FieldType.UINT32, true));
            ComParameters com = obj.ComList[comIndex];
            data.AddRange(DeviceDataParse.ObjectToBytes(com.Baudrate, FieldType.UINT32, true));
            data.AddRange(DeviceDataParse.ObjectToBytes(com.Databit, FieldType.UINT32, true));
            data.AddRange(DeviceDataParse.ObjectToBytes(com.Parity, FieldType.UINT32, true));
            data.AddRange(DeviceDataParse.ObjectToBytes(com.Stopbit, FieldType.UINT32, true));
            data.AddRange(DeviceDataParse.ObjectToBytes(com.FlowCtrl, FieldType.UINT32, true));
            data.AddRange(DeviceDataParse.ObjectToBytes(com.IntervalTimeout, FieldType.UInt, true));
            data.AddRange(DeviceDataParse.ObjectToBytes(com.MaxFrameLength, FieldType.UInt, true));
            // These four zero words fill the 16 bytes that ComParamFromBytes skips.
            data.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UInt, true));//begintime
            data.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UInt, true));//endtime
            data.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UInt, true));
            data.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UInt, true));
            data.AddRange(DeviceDataParse.ObjectToBytes(com.WorkMode, FieldType.UINT32, true));

            // 根据实际使用情况，socket相关参数为多个socket共用，每次只能一个socket工作
            int workChannelCount = obj.SocketList.Length / obj.ComList.Length;
            // Slots are addressed as comIndex * workChannelCount + i. For example, port 1 with six
            // channels uses SocketList[6] to [11].
            for (int i = 0; i < workChannelCount; i++)
            {
                int socketIndex = comIndex * workChannelCount + i;
                SocketParameters socket = obj.SocketList[socketIndex];
                // Only the first channel supplies the shared mode, local port and inverted use
                // flag, because the frame holds one copy of them. Those values on the other
                // channels are not written.
                if (i == 0)
                {
                    data.AddRange(DeviceDataParse.ObjectToBytes(socket.WorkMode, FieldType.UINT32, true));
                    data.AddRange(DeviceDataParse.ObjectToBytes(socket.LocalPort, FieldType.UINT32, true));
                    data.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(socket.UseSocket)), FieldType.UINT32, true));
                }
                // Each channel adds a 64-byte peer name and a peer port word.
                data.AddRange(DeviceDataParse.StringToBytes(socket.PeerName, 64, true));
                data.AddRange(DeviceDataParse.ObjectToBytes(socket.PeerPort, FieldType.UINT32, true));
            }
            data.AddRange(DeviceDataParse.ObjectToBytes(com.ComForwardingMode, FieldType.UINT32, true));
            data.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(com.DataCache), FieldType.UINT32, true));
            data.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(com.RegisterSwitch), FieldType.UINT32, true));
            data.AddRange(DeviceDataParse.ObjectToBytes(com.RegisterType, FieldType.UINT32, true));
            // The register payload follows the same truncate-to-40 and zero-pad rule as the
            // keepalive payload. Its length word is what the parser reads back as RegisterLength.
            byte[] buffer = new byte[40];
            byte[] data1 = BaseDeviceObject.RegisterToBytes(com.RegisterType, com.RegisterData);
            int len = data1.Length;
            if (len > buffer.Length)
            {
                len = buffer.Length;
            }
            Array.Copy(data1, buffer, len);
            data.AddRange(DeviceDataParse.ObjectToBytes(len, FieldType.UINT32, true));
            data.AddRange(buffer);
            // The three extension words are appended only when ExtParamVisible is Visible, as the
            // config parser sets it. Otherwise the frame ends 12 bytes earlier.
            if (com.ExtParamVisible == Visibility.Visible)
            {
                data.AddRange(DeviceDataParse.ObjectToBytes(com.HeadTimeOut, FieldType.UINT32, true));
                data.AddRange(DeviceDataParse.ObjectToBytes(com.AliveTime, FieldType.UINT32, true));
                data.AddRange(DeviceDataParse.ObjectToBytes(com.CacheValidTime, FieldType.UINT32, true));
            }
            return data.ToArray();
        }
        
        /// <summary>
        /// 获取请求数据帧
        /// </summary>
        /// <param name="index">索引</param>
        /// <returns>数据</returns>
        private byte[] GetRequestData(int index)
        {
            // The status request payload is just the index as one UINT32 word: 0 selects network
            // status, and n+1 selects serial port n.
            byte[] data = DeviceDataParse.ObjectToBytes(index, FieldType.UINT32, true);
            return data;
        }

        /// <summary>
        /// 获取设备状态参数
        /// </summary>
        /// <param name="obj">设备对象</param>
        /// <returns></returns>
        public bool GetDeviceStatusParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            // 获取网络配置信息
            int len = 4 + (4 * 4);
            // The network status reply is 20 bytes: the index word plus four IPv4 words. Any other
            // length fails the call.
            byte[] data = GetC2000StatusData(obj.MAC, len, 2000, GetRequestData(0), 0);
            if (data == null || data.Length != len)
            {
                return false;
            }
            NetStatusParamFromBytes(data, obj);

            // 获取串口配置信息
            len = 4 + (4 * 12) + (4 * 3) * 6;
            // Each port status reply is 124 bytes: the index word, twelve words of line and socket
            // settings, then six 12-byte channel entries. Ports are polled in order with a 10 ms
            // pause, and any reply of the wrong length fails the whole call.
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                data = GetC2000StatusData(obj.MAC, len, 2000, GetRequestData(i + 1), 0);
                if (data == null || data.Length != len)
                {
                    return false;
                }
                ComStatusParamFromBytes(data, obj, i);
                System.Threading.Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>
        /// 解析网络通信状态
        /// </summary>
        /// <param name="data">数据</param>
        /// <param name="obj">设备对象</param>
        private void NetStatusParamFromBytes(byte[] data, BaseDeviceObject obj)
        {
            int offset = 4;
            // A fresh object replaces slot 0, so the static-IP flag and keepalive fields from a
            // config read are not kept.
            obj.NetWorkList[0] = new NetWorkParameters();
            obj.NetWorkList[0].IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset, false));
            obj.NetWorkList[0].IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset, false));
            obj.NetWorkList[0].IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset, false));
            obj.NetWorkList[0].IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset, false));
        }

        /// <summary>
        /// 解析串口通信状态
        /// </summary>
        /// <param name="data">数据</param>
        /// <param name="obj">设备对象</param>
        /// <param name="comIndex">串口编号</param>
        private void ComStatusParamFromBytes(byte[] data, BaseDeviceObject obj, int comIndex)
        {
            int offset = 4;
            // Replaces the port's ComParameters. Unlike the config frame, this one carries
            // FlowCtrlStatus and has no reserved bytes, so WorkMode lands at offset 36.
            obj.ComList[comIndex] = new ComParameters();


            ComParameters com = obj.ComList[comIndex];
            com.ComIndex = comIndex;
            com.Baudrate = DeviceDataParse.ReadInt32(data, ref offset);
            com.Databit = DeviceDataParse.ReadInt32(data, ref offset);
            com.Parity = DeviceDataParse.ReadInt32(data, ref offset);
            com.Stopbit = DeviceDataParse.ReadInt32(data, ref offset);
            com.FlowCtrl = DeviceDataParse.ReadInt32(data, ref offset);
            com.FlowCtrlStatus = DeviceDataParse.ReadInt32(data, ref offset);
            com.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref offset);
            com.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref offset);
            com.WorkMode = DeviceDataParse.ReadInt32(data, ref offset);

            // 根据实际使用情况，socket相关参数为多个socket共用，每次只能一个socket工作
            int workmode = DeviceDataParse.ReadInt32(data, ref offset);
            // GetDeviceStatusParam passes only 124-byte replies, so the local port is always read
            // from there. A shorter frame would leave localport at 0 and take the next word as the
            // socket flag.
            int localport =0;
            //非2000IV可能不含该参数。
            if (data.Length >= 4 + (4 * 12) + (4 * 3) * 6)
            {
                localport = DeviceDataParse.ReadInt32(data, ref offset);
            } 
            // Inverted the same way as in ComParamFromBytes.
            int usesocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref offset)));
            int workChannelCount = obj.SocketList.Length / obj.ComList.Length;
            // Each channel entry holds three words: connection state, peer IPv4 address and peer
            // port.
            for (int i = 0; i < workChannelCount; i++)
            {
                int socketIndex = comIndex * workChannelCount + i;
                obj.SocketList[socketIndex] = new SocketParameters();
                SocketParameters socket = obj.SocketList[socketIndex];
                socket.ComIndex = comIndex;
                socket.WorkMode = workmode;
                socket.LocalPort = localport;
                socket.UseSocket = usesocket;
                // State 1 maps to the localized connected text, and every other value maps to not
                // connected.
                int connectionStatus = DeviceDataParse.ReadInt32(data, ref offset);
                // 连接状态：0-未连接；1-已连接
                socket.ConnectionStatus = connectionStatus == 1 ? 
                    MultiLanguageHelper.GetMultiLanguage("Common.Connected") : MultiLanguageHelper.GetMultiLanguage("Common.NotConnected");
                // The peer here is an IPv4 word, not the 64-byte name carried by the config frame.
                socket.PeerName = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset, false));
                socket.PeerPort = DeviceDataParse.ReadInt32(data, ref offset);
            }
        }

        /// <summary>
        /// 获取通信转发模式列表
        /// </summary>
        /// <returns>通信转发模式列表</returns>
        private List<KeyValuePair<int, string>> GetComForwardingModeList()
        {
            // Keys 0, 1 and 2 are the values stored in ComForwardingMode. The texts are looked up
            // in the current language on each call.
            List<KeyValuePair<int, string>> comForwardingModeList = new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(0,WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType1")),
                new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType5")),
                new KeyValuePair<int, string>(2, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType7"))
            };
            return comForwardingModeList;
        }
        #endregion
    }
}
