/*
 * Converts a device's settings and status between fixed binary blocks and the network, socket and
 * serial-port lists of a BaseDeviceObject. GetParam fetches the settings block, and
 * SettingFromBytes walks it with one running offset. SetParam rebuilds the same layout with
 * SettingToBytes and sends it. GetStatusParam fetches a status block of StatusDataLength bytes and
 * picks its layout from how many sockets share each serial port. The sizes of obj.ComList and
 * obj.SocketList must be set beforehand, because they decide how many port and socket blocks are
 * read or written, and NetWorkList must hold at least one entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LanraBex.Entity;
using LanraBex.Message;
using LanraBex.Helper;
using WelneTro.Utility.MultiLanguage;
using System.Windows.Resources;
using System.Windows.Threading;
using WelneTro.WindowsAPI;
namespace LanraBex.Windows.Setting
{
    /// <summary>
    /// SettingFromBytes and SettingToBytes must keep exactly the same field order, since both walk
    /// the block sequentially with no tags or offsets, and any field added to one must be added to
    /// the other.
    /// </summary>
    public class B2SCE0201BB6Handler : BaseSettingHandler
    {
        public B2SCE0201BB6Handler()
            : base()
        {
            // Counting each integer field as four bytes, the two lengths below match two ports
            // with one socket each: 76 + 2 × 184 = 444 for the settings block, and 16 + 2 × 128 =
            // 272 for the one-socket status layout.
            ModelId = 0x1114;
            //这里要注意要把所有数据结构加进去，包括网络，串口和Socket
            SettingDataLength = 444;
            //返回的状态数据包长度
            StatusDataLength = 272;
        }

        /// <summary>
        /// Returns false for a null device or when no settings bytes come back; otherwise it fills
        /// obj from the bytes and attaches the baud label list.
        /// </summary>
        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            //C2000的配置数据报ID是2000
            byte[] bytes = GetC2000SettingV2(obj.MAC, 0x7D0);
            if (bytes == null)
            {
                return false;
            }
            this.SettingFromBytes(bytes, obj);
            obj.BaudrateList = GetBaudrateList();
            return true;
        }

        /// <summary>
        /// 将配置数据结构解析为实体对象
        /// </summary>
        /// <param name="data">配置数据</param>
        /// <param name="obj">实体对象</param>
        public void SettingFromBytes(byte[] data, BaseDeviceObject obj)
        {
            // Every Read call advances this single cursor, so inserting or dropping a read shifts
            // every later field. The network part is a 4-byte flag, four 4-byte addresses, four
            // keep-alive integers and 40 content bytes, 76 bytes in all.
            int startIndex = 0;

            //Bit0: 使用静态IP
            //        Bit1: 强制使用PPPOE
            NetWorkParameters netParams = new NetWorkParameters();
            // The raw integer is kept, so both flag bits described above survive the read.
            netParams.UseStaticIP = DeviceDataParse.ReadInt32(data, ref startIndex, false);
            //本机IP地址
            netParams.IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref startIndex, false));
            //本机子网掩码
            netParams.IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref startIndex, false));
            //本机IP网关
            netParams.IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref startIndex, false));
            //DNS服务器
            netParams.IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref startIndex, false));
          
            //保活串口
            netParams.CanSetKeeplive = true;
            //心跳包开关
            netParams.KeepliveSwitch = (UInt16)DeviceDataParse.ReadInt32(data, ref startIndex, false);
            //心跳包类型
            netParams.KeepPackType = (UInt16)DeviceDataParse.ReadInt32(data, ref startIndex, false);
            //心跳包发送时间
            netParams.KeepliveTime = (UInt32)DeviceDataParse.ReadInt32(data, ref startIndex, false);
            //心跳包长度
            netParams.KeepPackLen = (UInt32)(UInt16)DeviceDataParse.ReadInt32(data, ref startIndex, false);
            //心跳包内容, 在结构中占40字节
            int dataLength = 40;
            // All 40 content bytes are consumed whatever the declared length, so the cursor lands
            // exactly on the first port block.
            byte[] keeplivePackBytes = DeviceDataParse.ReadBytes(data, ref startIndex, dataLength);
            // Only the first KeepPackLen bytes are shown, capped at 40. KeepPackLen keeps only the
            // low 16 bits of its field, so 0x00010006 becomes 6.
            if (netParams.KeepPackLen < dataLength)
            {
                dataLength = (int)netParams.KeepPackLen;
            }
            //保活内容，0: 16进制 1：ASCII
            if (netParams.KeepPackType == 0)
            {
                // Hex form: bytes 41 42 0A give "41-42-0A" from BitConverter, which becomes "41 42
                // 0A".
                netParams.KeeplivePack = BitConverter.ToString(keeplivePackBytes, 0, dataLength).Replace("-", " ");
            }
            else
            {
                // Any type other than 0 is read as ASCII, and NUL characters at both ends are
                // trimmed, so zero padding inside the declared length does not show.
                netParams.KeeplivePack = Encoding.ASCII.GetString(keeplivePackBytes, 0, dataLength).Trim(new char[] { '\0' });
            }
            // Replaces the first network entry outright, so NetWorkList must already have at least
            // one element.
            obj.NetWorkList[0] = netParams;
            // Integer division: 4 sockets over 1 port gives 4, and 2 over 2 gives 1. Sockets
            // beyond socketN × ComList.Length are never touched.
            int socketN = obj.SocketList.Length / obj.ComList.Length;
            
            for (int i = 0; i < obj.ComList.Length; i++)
            {               
                // Work mode and local port appear once per port on the wire and are copied into
                // every socket of that port.
                int portWorkMode = DeviceDataParse.ReadInt32(data, ref startIndex, false);
                int localPort = DeviceDataParse.ReadInt32(data, ref startIndex, false);
                for (int j = 0; j < socketN; j++)
                {
                    SocketParameters socket = new SocketParameters();
                    socket.ComIndex = i;
                    socket.WorkMode = portWorkMode;
                    socket.LocalPort = localPort;
                    // Each socket entry is a 64-byte peer name plus a 4-byte port, 68 bytes, so a
                    // whole port block is 116 + 68 × socketN bytes.
                    socket.PeerName = DeviceDataParse.ReadString(data, ref startIndex, 64);
                    socket.PeerPort = DeviceDataParse.ReadInt32(data, ref startIndex, false);
                    // The sockets of one port sit next to each other: with socketN 4, port 1
                    // socket 2 lands at index 6.
                    obj.SocketList[i * socketN + j] = socket;
                }

                // The stored flag is the inverse of the wire value: 0 on the wire becomes
                // UseSocket 1, and any nonzero value becomes 0. SettingToBytes inverts it back.
                int useSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref startIndex, false)));
                for (int j = 0; j < socketN; j++)
                {
                    // This is set after the socket loop because the flag follows the peer entries
                    // in the layout, and every socket of the port gets the same value.
                    obj.SocketList[i * socketN + j].UseSocket = useSocket;
                }

                // A new ComParameters replaces the entry, so fields not read here, such as
                // FlowCtrlStatus, keep whatever the new object starts with.
                ComParameters com = new ComParameters();
                com.ComIndex = i;
                //通讯串口波特率
                com.Baudrate = DeviceDataParse.ReadInt32(data, ref startIndex, false);
                //通讯数据位
                com.Databit = DeviceDataParse.ReadInt32(data, ref startIndex, false);
                //通讯校验位
                com.Parity = DeviceDataParse.ReadInt32(data, ref startIndex, false);
                //通讯停止位
                com.Stopbit = DeviceDataParse.ReadInt32(data, ref startIndex, false);
                //通讯串口流控，0: 无流控， 1：RTSCTS， 2：DSRDTR
                com.FlowCtrl = DeviceDataParse.ReadInt32(data, ref startIndex, false);
                //通讯串口超时时间，单位ms
                com.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref startIndex, false);
                //通讯串口最大字符长
                com.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref startIndex, false);
                //Reserved3
                startIndex += 16;

                // The 16 reserved bytes skipped above keep the cursor aligned with these five
                // 4-byte port fields.
                com.WorkMode = DeviceDataParse.ReadInt32(data, ref startIndex, false);
                com.ComForwardingMode = DeviceDataParse.ReadInt32(data, ref startIndex, false);
                com.RegisterSwitch = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref startIndex, false));
                com.RegisterType = DeviceDataParse.ReadInt32(data, ref startIndex, false);
                com.RegisterLength = DeviceDataParse.ReadInt32(data, ref startIndex, false);
                // The length is reset because the keep-alive step may have shrunk dataLength.
                dataLength = 40;

                // Register content also always takes 40 bytes; the cap below only limits how much
                // is turned into text.
                byte[] registerPackBytes = DeviceDataParse.ReadBytes(data, ref startIndex, dataLength);
                if (com.RegisterLength < dataLength)
                {
                    dataLength = com.RegisterLength;
                }
                if (com.RegisterType == 0)
                {
                    com.RegisterData = BitConverter.ToString(registerPackBytes, 0, dataLength).Replace("-", " ");
                }
                else
                {
                    // Unlike the keep-alive text, ASCII register data is not trimmed, so NUL
                    // padding within RegisterLength stays in the string.
                    com.RegisterData = Encoding.ASCII.GetString(registerPackBytes, 0, dataLength);
                }
                obj.ComList[i] = com;
            }
        }

        /// <summary>
        /// Returns false only for a null device; otherwise it returns the result of sending the
        /// rebuilt block under the same data ID that GetParam reads.
        /// </summary>
        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            //将实体对象解析为数据结构
            byte[] data = SettingToBytes(obj);
            return SetC2000SettingV2(obj.MAC, data, 0x07D0);
        }

        /// <summary>
        /// 将实体对象解析为配置数据结构
        /// </summary>
        /// <param name="obj">设备实体</param>
        /// <returns>配置数据</returns>
        private byte[] SettingToBytes(BaseDeviceObject obj)
        {
            // Appends fields in the order SettingFromBytes reads them, so the block length follows
            // the port and socket counts of obj.
            List<byte> list = new List<byte>();

            //静态IP
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].UseStaticIP, FieldType.Int32));
            //本机IP地址
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPAddr));
            //本机子网掩码
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPNetMask));
            //本机IP网关
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPGateway));
            //DNS服务器
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPDnsServer));


            //心跳包开关
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveSwitch, FieldType.Int32));
            //心跳包类型
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepPackType, FieldType.Int32));
            //心跳包发送时间
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveTime, FieldType.Int32));
            //心跳包内容, 在结构中占40字节
            byte[] keepliveBytes = new byte[40];
            // The text is serialized according to KeepPackType. Content longer than 40 bytes is
            // cut to its first 40, and shorter content is followed by the zeros of the fresh
            // buffer.
            byte[] serialKeepliveBytes = BaseDeviceObject.KeepliveToBytes((int)obj.NetWorkList[0].KeepPackType, obj.NetWorkList[0].KeeplivePack);
            int length = serialKeepliveBytes.Length;
            if (length > keepliveBytes.Length)
            {
                length = keepliveBytes.Length;
            }
            // The length field written next is this capped count, not the KeepPackLen property: a
            // 50-byte pack is written with length 40.
            Array.Copy(serialKeepliveBytes, keepliveBytes, length);
            //心跳包长度
            list.AddRange(DeviceDataParse.ObjectToBytes(length, FieldType.Int32));
            // The whole 40-byte buffer is always appended, so the port blocks start at the offset
            // the reader expects.
            list.AddRange(keepliveBytes);

            // This is the same division as on the reading side; both sides must see the same
            // counts for the layouts to line up.
            int socketN = obj.SocketList.Length / obj.ComList.Length;
                      
            // Per-port shared values are taken from the port's first socket, index i × socketN;
            // work mode, local port and the use flag set on its other sockets are not written.
            for (int i = 0; i < obj.ComList.Length; i++)
            {              
                //工作模式
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socketN].WorkMode, FieldType.Int32));
                //本地端口
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socketN].LocalPort, FieldType.Int32));
                // Peer entries go out in socket order, matching the reader's index i × socketN +
                // j.
                for (int j = 0; j < socketN; j++)
                {
                    //对端IP
                    list.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socketN + j].PeerName, FieldType.String, false, 64));
                    //对端端口
                    list.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socketN + j].PeerPort, FieldType.Int32));
                }
                
                // Writes the inverse of the first socket's UseSocket, undoing the inversion done
                // when reading.
                list.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(obj.SocketList[i * socketN].UseSocket)), FieldType.Int32));

                //波特率
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Baudrate, FieldType.Int32));

                //数据位
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Databit, FieldType.Int32));
                //奇偶校验
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Parity, FieldType.Int32));
                //停止位
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Stopbit, FieldType.Int32));
                //控制流
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].FlowCtrl, FieldType.Int32));
                //组包时间
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].IntervalTimeout, FieldType.UInt32));
                //最大帧长
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].MaxFrameLength, FieldType.UInt32));

                //Reserved3
                list.AddRange(new byte[16]);

                // These follow the 16 zero bytes of the reserved field, in the order the reader
                // expects; RegisterSwitch true is written as 1 and false as 0.
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].WorkMode, FieldType.Int32));
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].ComForwardingMode, FieldType.Int32));
                list.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(obj.ComList[i].RegisterSwitch), FieldType.Int32));
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].RegisterType, FieldType.Int32));

                //注册包内容, 在结构中占40字节
                byte[] registerdataBytes = new byte[40];

                // Register content follows the keep-alive pattern: the serialized bytes are capped
                // at 40, the capped count is written as the length, and the full 40-byte buffer is
                // appended. com.RegisterLength itself is not used.
                byte[] serialRegisterBytes = BaseDeviceObject.RegisterToBytes(obj.ComList[i].RegisterType, obj.ComList[i].RegisterData);
                length = serialRegisterBytes.Length;
                if (length > registerdataBytes.Length)
                {
                    length = registerdataBytes.Length;
                }
                Array.Copy(serialRegisterBytes, registerdataBytes, length);
                //注册包长度
                list.AddRange(DeviceDataParse.ObjectToBytes(length, FieldType.Int32));
                list.AddRange(registerdataBytes);

            }
            return list.ToArray();
        }

        /// <summary>
        /// 获取状态
        /// </summary>
        /// <param name="obj">设备实体对象</param>
        /// <returns>是否获取成功</returns>
        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            // Returns false for a null device, or when the status block is missing or its length
            // differs from StatusDataLength.
            if (obj == null)
            {
                return false;
            }
            // An exception thrown while parsing is caught and ignored. Control then falls through
            // to the baud list and true is returned, so obj may hold a mix of newly parsed and
            // earlier entries.
            try
            {
                //C2000的配置数据报ID是2000
                byte[] bytes = GetC2000StatusData(obj.MAC, StatusDataLength);
                //返回的状态数据包长度不对
                if (bytes == null || bytes.Length != StatusDataLength)
                {
                    return false;
                }
                // The status block starts directly with four 4-byte addresses, with no static-IP
                // or keep-alive fields before them.
                int startIndex = 0;
                
                NetWorkParameters netStatus = new NetWorkParameters();
                //本机IP地址
                netStatus.IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(bytes, ref startIndex, false));
                //本机子网掩码
                netStatus.IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(bytes, ref startIndex, false));
                //本机IP网关
                netStatus.IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(bytes, ref startIndex, false));
                //DNS服务器
                netStatus.IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(bytes, ref startIndex, false));
                // A new object replaces the first network entry, so only the four addresses are
                // set in it.
                obj.NetWorkList[0] = netStatus;
                // socketN picks the layout. Above 1, each port block is its serial fields, then
                // shared socket fields, then 12 bytes per socket. At 1, each port puts its socket
                // fields first.
                int socketN = obj.SocketList.Length / obj.ComList.Length;

                //C2000是4口人口串转设备， SocketList和ComList个数不相等；其他是一比一
                if (socketN > 1)
                {
                    //C2000PLUS
                    if (obj.ComList.Length == 1)
                    {
                        for (int i = 0; i < obj.ComList.Length; i++)
                        {
                            // The serial part is nine 4-byte fields, 36 bytes, and it includes the
                            // current flow-control state that the settings block lacks.
                            ComParameters com = new ComParameters();
                            com.ComIndex = i;
                            //通讯串口波特率
                            com.Baudrate = DeviceDataParse.ReadInt32(bytes, ref startIndex, false);
                            //通讯数据位
                            com.Databit = DeviceDataParse.ReadInt32(bytes, ref startIndex, false);
                            //通讯校验位
                            com.Parity = DeviceDataParse.ReadInt32(bytes, ref startIndex, false);
                            //通讯停止位
                            com.Stopbit = DeviceDataParse.ReadInt32(bytes, ref startIndex, false);
                            //通讯串口流控，0: 无流控， 1：RTSCTS， 2：DSRDTR
                            com.FlowCtrl = DeviceDataParse.ReadInt32(bytes, ref startIndex, false);
                            //当前流控状态  0：无效  1：有效
                            com.FlowCtrlStatus = DeviceDataParse.ReadInt32(bytes, ref startIndex, false);

                            //通讯串口超时时间，单位ms
                            com.IntervalTimeout = DeviceDataParse.ReadUInt32(bytes, ref startIndex, false);
                            //通讯串口最大字符长
                            com.MaxFrameLength = DeviceDataParse.ReadUInt32(bytes, ref startIndex, false);
                            com.WorkMode = DeviceDataParse.ReadInt32(bytes, ref startIndex, false);
                            obj.ComList[i] = com;

                            // Work mode and the use flag are shared by all sockets of the port;
                            // the flag is inverted as in the settings block.
                            int portWorkMode = DeviceDataParse.ReadInt32(bytes, ref startIndex, false);
                            int useSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(bytes, ref startIndex, false)));
                            for (int j = 0; j < socketN; j++)
                            {
                                SocketParameters socket = new SocketParameters();
                                socket.ComIndex = i;
                                socket.WorkMode = portWorkMode;
                                socket.UseSocket = useSocket;
                                
                                //Socket是否连接
                                int connectionStatus = DeviceDataParse.ReadInt32(bytes, ref startIndex, false);
                                // Only a status of 1 counts as connected; every other value shows
                                // the not-connected text from the language resources.
                                socket.ConnectionStatus = connectionStatus == 1 ? MultiLanguageHelper.GetMultiLanguage("Common.Connected") : MultiLanguageHelper.GetMultiLanguage("Common.NotConnected");

                                // Here the peer is a 4-byte address turned into dotted text, not
                                // the 64-byte name used in the settings block.
                                socket.PeerName = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(bytes, ref startIndex, false));

                                socket.PeerPort = DeviceDataParse.ReadInt32(bytes, ref startIndex, false);
                                // This layout holds no local port, so it is set to 0.
                                socket.LocalPort = 0;
                                obj.SocketList[i * socketN + j] = socket;
                            }
                        }
                    }
                    else
                    {
                        // Uses the same per-port layout as the single-port case, repeated for each
                        // port, with sockets stored from index i × socketN.
                        for (int i = 0; i < obj.ComList.Length; i++)
                        {
                            ComParameters com = new ComParameters();
                            com.ComIndex = i;
                            //通讯串口波特率
                            com.Baudrate = DeviceDataParse.ReadInt32(bytes, ref startIndex, false);
                            //通讯数据位
                            com.Databit = DeviceDataParse.ReadInt32(bytes, ref startIndex, false);
                            //通讯校验位
                            com.Parity = DeviceDataParse.ReadInt32(bytes, ref startIndex, false);
                            //通讯停止位
                            com.Stopbit = DeviceDataParse.ReadInt32(bytes, ref startIndex, false);
                            //通讯串口流控，0: 无流控， 1：RTSCTS， 2：DSRDTR
                            com.FlowCtrl = DeviceDataParse.ReadInt32(bytes, ref startIndex, false);
                            //当前流控状态  0：无效  1：有效
                            com.FlowCtrlStatus = DeviceDataParse.ReadInt32(bytes, ref startIndex, false);

                            //通讯串口超时时间，单位ms
                            com.IntervalTimeout = DeviceDataParse.ReadUInt32(bytes, ref startIndex, false);
                            //通讯串口最大字符长
                            com.MaxFrameLength = DeviceDataParse.ReadUInt32(bytes, ref startIndex, false);
                            com.WorkMode = DeviceDataParse.ReadInt32(bytes, ref startIndex, false);
                            obj.ComList[i] = com;

                            int portWorkMode = DeviceDataParse.ReadInt32(bytes, ref startIndex, false);
                            int useSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(bytes, ref startIndex, false)));
                            for (int j = 0; j < socketN; j++)
                            {
                                SocketParameters socket = new SocketParameters();
                                socket.ComIndex = i;
                                socket.WorkMode = portWorkMode;
                                socket.UseSocket = useSocket;
                                //Socket是否连接
                                int connectionStatus = DeviceDataParse.ReadInt32(bytes, ref startIndex, false);
                                // As above, only a status of 1 maps to the connected text.
                                socket.ConnectionStatus = connectionStatus == 1 ? MultiLanguageHelper.GetMultiLanguage("Common.Connected") : MultiLanguageHelper.GetMultiLanguage("Common.NotConnected");
                                
                                socket.PeerName = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(bytes, ref startIndex, false));
                                socket.PeerPort = DeviceDataParse.ReadInt32(bytes, ref startIndex, false);
                                socket.LocalPort = 0;
                                obj.SocketList[i * socketN + j] = socket;
                            }
                        }
                    }
                }
                else
                {
                    // One socket per port: each 128-byte port block is 92 bytes of socket fields
                    // followed by the 36 serial bytes. Two ports plus the 16-byte address header
                    // give 272.
                    for (int i = 0; i < obj.ComList.Length; i++)
                    {

                        SocketParameters socket = new SocketParameters();
                        socket.ComIndex = i;
                        socket.WorkMode = DeviceDataParse.ReadInt32(bytes, ref startIndex, false);
                        socket.LocalPort = DeviceDataParse.ReadInt32(bytes, ref startIndex, false);
                        socket.PeerName = DeviceDataParse.ReadString(bytes, ref startIndex, 64);
                        socket.PeerPort = DeviceDataParse.ReadInt32(bytes, ref startIndex, true);
                        socket.UseSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(bytes, ref startIndex, false)));
                        int connectionStatus = DeviceDataParse.ReadInt32(bytes, ref startIndex, false);
                        socket.ConnectionStatus = connectionStatus == 1 ? MultiLanguageHelper.GetMultiLanguage("Common.Connected") : MultiLanguageHelper.GetMultiLanguage("Common.NotConnected");
                        // These overwrite the PeerName and PeerPort read above, so the socket ends
                        // with the dotted address and this later port value.
                        socket.PeerName = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(bytes, ref startIndex, false));
                        socket.PeerPort = DeviceDataParse.ReadInt32(bytes, ref startIndex, false);
                        // Indexed by i directly, since socketN is 1 here.
                        obj.SocketList[i] = socket;
                        ComParameters com = new ComParameters();
                        com.ComIndex = i;
                        //通讯串口波特率
                        com.Baudrate = DeviceDataParse.ReadInt32(bytes, ref startIndex, false);
                        //通讯数据位
                        com.Databit = DeviceDataParse.ReadInt32(bytes, ref startIndex, false);
                        //通讯校验位
                        com.Parity = DeviceDataParse.ReadInt32(bytes, ref startIndex, false);
                        //通讯停止位
                        com.Stopbit = DeviceDataParse.ReadInt32(bytes, ref startIndex, false);
                        //通讯串口流控，0: 无流控， 1：RTSCTS， 2：DSRDTR
                        com.FlowCtrl = DeviceDataParse.ReadInt32(bytes, ref startIndex, false);
                        //当前流控状态  0：无效  1：有效
                        com.FlowCtrlStatus = DeviceDataParse.ReadInt32(bytes, ref startIndex, false);

                        //通讯串口超时时间，单位ms
                        com.IntervalTimeout = DeviceDataParse.ReadUInt32(bytes, ref startIndex, false);
                        //通讯串口最大字符长
                        com.MaxFrameLength = DeviceDataParse.ReadUInt32(bytes, ref startIndex, false);
                        com.WorkMode = DeviceDataParse.ReadInt32(bytes, ref startIndex, false);
                        obj.ComList[i] = com;
                    }
                }

            }
            catch (Exception)
            {

            }
            // Reached on every path past the length check, including after a swallowed exception.
            obj.BaudrateList = GetBaudrateList();
            return true;
        }
        /// <summary>
        /// Builds a fresh list on each call that maps indexes 0 to 9 to fixed speed labels in
        /// descending order; GetParam and GetStatusParam attach it to the device.
        /// </summary>
        private List<KeyValuePair<int, string>> GetBaudrateList()
        {
            return new List<KeyValuePair<int, string>>() 
            {
                new KeyValuePair<int, string>(0, "1000K"),
                new KeyValuePair<int, string>(1, "500K"),
                new KeyValuePair<int, string>(2, "250K"),
                new KeyValuePair<int, string>(3, "125K"),
                new KeyValuePair<int, string>(4, "100K"),
                new KeyValuePair<int, string>(5, "50K"),
                new KeyValuePair<int, string>(6, "20K"),
                new KeyValuePair<int, string>(7, "13.3K"),
                new KeyValuePair<int, string>(8, "10K"),
                new KeyValuePair<int, string>(9, "5K"),
            };
        }
    }
}
