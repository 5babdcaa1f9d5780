/*
 * Reads and writes one device model's settings as a fixed binary block, and builds the choice
 * lists the settings screen offers for it. GetParam fetches the block by MAC and picks one of
 * three layouts from its length. It parses the block into the object's network, COM and socket
 * entries and stores that length in DataLength. SetParam later uses DataLength to serialize the
 * object back in the matching layout, so an object must be read before it is written. Each reader
 * and its writer walk the same field order with a running offset, so a field added to one must be
 * added at the same place in the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Entity;
using LanraBex.DeviceAPI;
using LanraBex.Helper;
using LanraBex.Message;
using LanraBex.Windows.Common;
using WelneTro.HelpManager;


namespace LanraBex.Windows.Setting
{
    /// <summary>
    /// Binds the shared setting handler to model id 553 and overrides its read, write and status
    /// steps for this model's byte layouts.
    /// </summary>
    public class N2A1Handler : BaseSettingHandler
    {
        public N2A1Handler()
        {
            ModelId = 553;
            SettingDataLength = 524; // 包括密码
            // Starting value only; GetStatusParam reassigns it to 132 or 136 on every call,
            // depending on the device version.
            StatusDataLength = 132;
        }

        /// <summary>
        /// Returns false, leaving obj untouched, when obj is null or the device returns no data;
        /// otherwise it fills obj and its choice lists and returns true.
        /// </summary>
        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }

            byte[] s = GetC2000SettingV2(obj.MAC, 2000, null, -1);

            if (s == null)
            {
                return false;
            }

            // DataLength is the only record of which layout was parsed, and SetParam branches on
            // the same thresholds to write it back.
            obj.DataLength = s.Length;
            // With one COM port and one socket, the fields SettingFromBytes reads add up to
            // exactly 552 bytes: a 124-byte header, 128 per COM, 200 for Wi-Fi, 48 for the
            // register packet and 52 for the heartbeat.
            if (s.Length == 552)
            {
                // One socket slot per COM port, so the parsers' SocketCountPerCOM comes out as 1;
                // the V2 branch keeps the existing SocketList, and its length decides how many
                // sockets per port are read.
                obj.SocketList = new SocketParameters[obj.ComList.Length];
                SettingFromBytes(s, obj);
            }
            else if (s.Length >= 600)
            {
                // 5.0
                SettingFromBytesV2(s, obj);
                // The forwarding-mode choices are attached only for the 600-byte-or-more layout.
                obj.ComForwardingModeList = GetComForwardingModeList();
            }
            else
            {
                // 1001
                obj.SocketList = new SocketParameters[obj.ComList.Length];
                SettingFromBytes1001(s, obj);
            }

            // These lists are attached after every layout, so the UI gets them whichever branch
            // parsed the data.
            obj.BaudrateList = GetBaudrateList(obj.Version);
            obj.ParityList = GetParityList();
            obj.StopBitList = GetStopbitList();
            obj.DataBitList = GetDatabitList(obj.Version);

            return true;
        }

        /// <summary>
        /// Parses the 552-byte layout. Every read advances startIndex by the field's size, so the
        /// order of the reads below is the wire order.
        /// </summary>
        private void SettingFromBytes(byte[] data, BaseDeviceObject obj)
        {
            // Skips the leading 4 bytes, the slot where SettingToBytes writes the verify password,
            // so the password is never parsed back.
            int startIndex = 4;
            // The device stores a dynamic-IP flag where the object keeps UseStaticIP, so the value
            // is inverted on read: a stored 1 becomes UseStaticIP 0, and a stored 0 becomes 1.
            NetWorkParameters netWorkObj = new NetWorkParameters();

            //本地IP
            netWorkObj.IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref startIndex, false));
            //本地TCP端口
            netWorkObj.LocalPort = DeviceDataParse.ReadInt32(data, ref startIndex, false);
            //掩码
            netWorkObj.IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref startIndex, false));
            //网关地址
            netWorkObj.IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref startIndex, false));
            //IP动态分配
            netWorkObj.UseStaticIP = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref startIndex, false)));
            //服务器地址
            netWorkObj.ServerIP = DeviceDataParse.ReadString(data, ref startIndex, 64);
            //服务器端口
            netWorkObj.ServerPort = DeviceDataParse.ReadInt32(data, ref startIndex, false);
            //DNS
            netWorkObj.IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref startIndex, false));
            //TCP C/S模式
            netWorkObj.WorkMode = DeviceDataParse.ReadUInt32(data, ref startIndex, false);
            //自动上传
            netWorkObj.AutoUpload = DeviceDataParse.ReadInt16(data, ref startIndex, false) == 1;


            //模块地址
            netWorkObj.DeviceID = DeviceDataParse.ReadUInt16(data, ref startIndex, false);
            // The 20-byte name ends the network header at offset 124, counting the 4 skipped
            // password bytes.
            obj.Name = DeviceDataParse.ReadString(data, ref startIndex, 20);

            // Only the first network entry is filled by this layout.
            obj.NetWorkList[0] = netWorkObj;

            //串口和UDP/TCP
            int SocketCountPerCOM = obj.SocketList.Length / obj.ComList.Length;
            // Each COM block is 8 bytes of socket settings, 68 per socket, a 4-byte connection
            // flag, 20 bytes of line settings, 8 of framing, 16 reserved and 4 of modes; that is
            // 128 bytes with one socket.
            for (int i = 0; i < obj.ComList.Length; i++)
            {


                // Login mode and local port are stored once per COM port and copied into every
                // socket of that port.
                int tcpClientLoginMode = DeviceDataParse.ReadInt32(data, ref startIndex, false);
                int comLocalPort = DeviceDataParse.ReadInt32(data, ref startIndex, false);

                for (int j = 0; j < SocketCountPerCOM; j++)
                {
                    SocketParameters socketObj = new SocketParameters();
                    //串口序号
                    socketObj.ComIndex = i;
                    //应用模式 0 Sock Server 1 Sock Client
                    socketObj.WorkMode = tcpClientLoginMode;
                    //本地端口
                    socketObj.LocalPort = comLocalPort;
                    //目标地址
                    socketObj.PeerName = DeviceDataParse.ReadString(data, ref startIndex, 64);
                    //目标端口
                    socketObj.PeerPort = DeviceDataParse.ReadInt32(data, ref startIndex, false);
                    // Sockets are stored flat, port by port; with 2 sockets per port, port 1's
                    // second socket lands at index 1 * 2 + 1 = 3.
                    obj.SocketList[i * SocketCountPerCOM + j] = socketObj;
                }

                //连接方式
                int tcpmode = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref startIndex, false)));

                // The connection flag sits after the peer list and is inverted like the IP flag,
                // so a stored nonzero value gives UseSocket 0 for every socket of the port.
                for (int j = 0; j < SocketCountPerCOM; j++)
                {
                    obj.SocketList[i * SocketCountPerCOM + j].UseSocket = tcpmode;
                }

                ComParameters comObj = new ComParameters();
                comObj.ComIndex = i;
                //波特率
                comObj.Baudrate = DeviceDataParse.ReadInt32(data, ref startIndex, false);
                //数据位
                comObj.Databit = DeviceDataParse.ReadInt32(data, ref startIndex, false);
                //效验位
                comObj.Parity = DeviceDataParse.ReadInt32(data, ref startIndex, false);
                //停止位
                comObj.Stopbit = DeviceDataParse.ReadInt32(data, ref startIndex, false);
                //流控
                comObj.FlowCtrl = DeviceDataParse.ReadInt32(data, ref startIndex, false);

                //组包参数
                comObj.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref startIndex, false);
                comObj.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref startIndex, false);
                //保留
                startIndex += 16;

                // In this layout the COM work mode and forwarding mode are 16-bit each; the V2
                // layout reads them as 32-bit.
                comObj.WorkMode = DeviceDataParse.ReadInt16(data, ref startIndex, false);
                comObj.ComForwardingMode = DeviceDataParse.ReadInt16(data, ref startIndex, false);

                obj.ComList[i] = comObj;
            }

            #region WIFI

            // The Wi-Fi block follows all COM blocks: 4-byte type, 4-byte channel, then fixed 32-
            // and 64-byte SSID and password fields for both AP and station.
            netWorkObj.NetWorkType = DeviceDataParse.ReadInt32(data, ref startIndex, false);
            netWorkObj.APChannel = DeviceDataParse.ReadInt32(data, ref startIndex, false);
            netWorkObj.APSSID = DeviceDataParse.ReadString(data, ref startIndex, 32);
            netWorkObj.APPwd = DeviceDataParse.ReadString(data, ref startIndex, 64);
            netWorkObj.STASSID = DeviceDataParse.ReadString(data, ref startIndex, 32);
            netWorkObj.STAPwd = DeviceDataParse.ReadString(data, ref startIndex, 64);

            #endregion

            #region 注册包设置

            // This layout has a single register packet for the whole device, kept on the network
            // entry rather than per COM port.
            netWorkObj.CanSetRegisterType = true;
            //数据类型
            netWorkObj.RegisterType = (int)DeviceDataParse.ReadUInt32(data, ref startIndex, false);
            //数据长度
            netWorkObj.RegisterLength = (int)DeviceDataParse.ReadUInt32(data, ref startIndex, false);
            // The payload slot is always 40 bytes; the stored length only limits how much is
            // decoded. A length of 12 reads 12 bytes, and a length above 40 is cut to 40.
            int lengthTmp = 40;
            if (netWorkObj.RegisterLength < lengthTmp)
            {
                lengthTmp = netWorkObj.RegisterLength;
            }
            //内容
            byte[] tmpregister = DeviceDataParse.ReadBytes(data, ref startIndex, lengthTmp);
            if (netWorkObj.RegisterType == 0)
            {
                // Type 0 shows the bytes as spaced hex pairs, for example 0x01 0xAB as "01 AB";
                // any other type decodes them as ASCII text.
                netWorkObj.RegisterData = BitConverter.ToString(tmpregister).Replace("-", " ");
            }
            else
            {
                netWorkObj.RegisterData = Encoding.ASCII.GetString(tmpregister);
            }
            // Moves past the unread rest of the 40-byte slot, so a length of 12 skips 28 more
            // bytes and the heartbeat fields start at a fixed offset.
            startIndex += 40 - lengthTmp;
            #endregion

            #region 心跳包

            // The heartbeat switch and type are 16-bit here, followed by 32-bit time and length
            // and a 40-byte payload slot.
            netWorkObj.CanSetKeeplive = true;
            //保活开关
            netWorkObj.KeepliveSwitch = DeviceDataParse.ReadUInt16(data, ref startIndex, false);
            //心跳包类型
            netWorkObj.KeepPackType = DeviceDataParse.ReadUInt16(data, ref startIndex, false);
            //保活时间
            netWorkObj.KeepliveTime = DeviceDataParse.ReadUInt32(data, ref startIndex, false);
            //保活包长度
            netWorkObj.KeepPackLen = DeviceDataParse.ReadUInt32(data, ref startIndex, false);

            lengthTmp = 40;
            if (netWorkObj.KeepPackLen < lengthTmp)
            {
                lengthTmp = (int)netWorkObj.KeepPackLen;
            }

            // The heartbeat payload is the last field read, so the unused tail of its slot is not
            // skipped.
            tmpregister = DeviceDataParse.ReadBytes(data, ref startIndex, lengthTmp);

            if (netWorkObj.KeepPackType == 0)
            {
                netWorkObj.KeeplivePack = BitConverter.ToString(tmpregister).Replace("-", " ");
            }
            else
            {
                netWorkObj.KeeplivePack = Encoding.ASCII.GetString(tmpregister);
            }

            #endregion
        }

        /// <summary>
        /// Parses the layout used for blocks of 600 bytes or more. It has no password prefix, keeps
        /// its register packet per COM port and uses 32-bit fields throughout.
        /// </summary>
        private void SettingFromBytesV2(byte[] data, BaseDeviceObject obj)
        {
            // Reading starts at offset 0, and the static-IP flag is taken as stored, with no
            // inversion, unlike the 552 layout.
            int startIndex = 0;
            NetWorkParameters netWorkObj = new NetWorkParameters();

            //静态IP
            netWorkObj.UseStaticIP = Convert.ToInt32(DeviceDataParse.ReadInt32(data, ref startIndex, false));
            netWorkObj.IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref startIndex, false));
            //掩码
            netWorkObj.IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref startIndex, false));
            //网关地址
            netWorkObj.IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref startIndex, false));
            //DNS
            netWorkObj.IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref startIndex, false));

            #region 心跳包
            // Each heartbeat field is read as a 32-bit integer and cast to the narrower type the
            // object keeps.
            netWorkObj.CanSetKeeplive = true;
            //保活开关
            netWorkObj.KeepliveSwitch = (ushort)DeviceDataParse.ReadInt32(data, ref startIndex, false);
            //心跳包类型
            netWorkObj.KeepPackType = (ushort)DeviceDataParse.ReadInt32(data, ref startIndex, false);
            //保活时间
            netWorkObj.KeepliveTime = (uint)DeviceDataParse.ReadInt32(data, ref startIndex, false);
            //保活包长度
            netWorkObj.KeepPackLen = (uint)DeviceDataParse.ReadInt32(data, ref startIndex, false);

            //保活包
            int lengthTmp = 40;
            // The full 40-byte slot is read before the length is clamped, so the cursor always
            // moves 40 bytes; this puts 76 bytes before the first COM block.
            byte[] tmpregister = DeviceDataParse.ReadBytes(data, ref startIndex, lengthTmp);

            if (netWorkObj.KeepPackLen < lengthTmp)
            {
                lengthTmp = (int)netWorkObj.KeepPackLen;
            }

            if (netWorkObj.KeepPackType == 0)
            {
                // With a heartbeat length of 0, nothing is decoded and the pack becomes an empty
                // string.
                netWorkObj.KeeplivePack = BitConverter.ToString(tmpregister, 0, lengthTmp).Replace("-", " ");
            }
            else
            {
                netWorkObj.KeeplivePack = Encoding.ASCII.GetString(tmpregister, 0, lengthTmp);
            }

            #endregion

            obj.NetWorkList[0] = netWorkObj;

            //串口和UDP/TCP
            int SocketCountPerCOM = obj.SocketList.Length / obj.ComList.Length;
            // Each COM block here takes 116 bytes plus 68 per socket, ordered as line settings,
            // reserved bytes, work mode, socket settings, peers, forwarding mode and register
            // packet.
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                ComParameters comObj = new ComParameters();
                comObj.ComIndex = i;
                //波特率
                comObj.Baudrate = DeviceDataParse.ReadInt32(data, ref startIndex, false);
                //数据位
                comObj.Databit = DeviceDataParse.ReadInt32(data, ref startIndex, false);
                //效验位
                comObj.Parity = DeviceDataParse.ReadInt32(data, ref startIndex, false);
                //停止位
                comObj.Stopbit = DeviceDataParse.ReadInt32(data, ref startIndex, false);
                //流控
                comObj.FlowCtrl = DeviceDataParse.ReadInt32(data, ref startIndex, false);

                //组包参数
                comObj.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref startIndex, false);
                comObj.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref startIndex, false);
                //保留
                startIndex += 16;

                // The COM work mode is 32-bit in this layout.
                comObj.WorkMode = DeviceDataParse.ReadInt32(data, ref startIndex, false);


                // Login mode, local port and connection flag all come before the peer list here,
                // whereas the 552 layout reads the flag after the peers.
                int tcpClientLoginMode = DeviceDataParse.ReadInt32(data, ref startIndex, false);
                int comLocalPort = DeviceDataParse.ReadInt32(data, ref startIndex, false);

                //连接方式
                int tcpmode = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref startIndex, false)));


                // SocketList is not reallocated for this layout, so its existing length divided by
                // the port count sets how many peer entries each block holds.
                for (int j = 0; j < SocketCountPerCOM; j++)
                {
                    SocketParameters socketObj = new SocketParameters();
                    //串口序号
                    socketObj.ComIndex = i;
                    //应用模式 0 Sock Server 1 Sock Client
                    socketObj.WorkMode = tcpClientLoginMode;
                    //本地端口
                    socketObj.LocalPort = comLocalPort;
                    //目标地址
                    socketObj.PeerName = DeviceDataParse.ReadString(data, ref startIndex, 64);
                    //目标端口
                    socketObj.PeerPort = DeviceDataParse.ReadInt32(data, ref startIndex, false);
                    obj.SocketList[i * SocketCountPerCOM + j] = socketObj;
                }

                for (int j = 0; j < SocketCountPerCOM; j++)
                {
                    obj.SocketList[i * SocketCountPerCOM + j].UseSocket = tcpmode;
                }


                // Forwarding mode follows the peer list and is 32-bit here.
                comObj.ComForwardingMode = DeviceDataParse.ReadInt32(data, ref startIndex, false);

                #region 注册包
                // In this layout each COM port carries its own register switch, type, length and
                // 40-byte payload.
                comObj.CanSetRegister = true;
                //注册包开关
                comObj.RegisterSwitch = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref startIndex, false));
                //数据类型
                comObj.RegisterType = DeviceDataParse.ReadInt32(data, ref startIndex, false);
                //数据长度
                comObj.RegisterLength = DeviceDataParse.ReadInt32(data, ref startIndex, false);

                //注册包内容
                lengthTmp = 40;
                // As with the heartbeat, the whole 40-byte slot is consumed first and the length
                // only limits decoding, so the next port's block starts at a fixed offset.
                tmpregister = DeviceDataParse.ReadBytes(data, ref startIndex, lengthTmp);

                if (comObj.RegisterLength < lengthTmp)
                {
                    lengthTmp = comObj.RegisterLength;
                }

                if (comObj.RegisterType == 0)
                {
                    comObj.RegisterData = BitConverter.ToString(tmpregister, 0, lengthTmp).Replace("-", " ");
                }
                else
                {
                    comObj.RegisterData = Encoding.ASCII.GetString(tmpregister, 0, lengthTmp);
                }

                #endregion

                obj.ComList[i] = comObj;
            }
        }

        /// <summary>
        /// Returns false for a null object; otherwise it returns whatever the send call reports for
        /// the bytes built from obj.
        /// </summary>
        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }

            byte[] data = null;

            // The layout is chosen from the length stored by GetParam, as it was read: 600 or
            // more, exactly 552, or otherwise the 1001 layout.
            if (obj.DataLength >= 600)
            {
                data = SettingToBytesV2(obj);
            }
            else if (obj.DataLength == 552)
            {
                // Passing false writes the password with the same byte-order flag used for every
                // other field.
                data = SettingToBytes(obj, false);
            }
            else
            {
                // 1001
                data = SettingToBytes1001(obj, false);
            }

            return SetC2000SettingV2(obj.MAC, data, 2000, -1, true, 4);
        }

        /// <summary>
        /// Builds the 552-byte layout field for field in the order SettingFromBytes reads it, with
        /// the verify password placed in the 4 bytes that the reader skips.
        /// </summary>
        private byte[] SettingToBytes(BaseDeviceObject obj, bool passwordBigEndian = false)
        {
            List<byte> data = new List<byte>();
            // The flag changes the byte order of the password only; every later field uses false.
            if (passwordBigEndian)
            {
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.VerifyPassword, FieldType.FTU32, true, 0, 1));
            }
            else
            {
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.VerifyPassword, FieldType.FTU32, false, 0, 1));
            }

            data.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPAddr));
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].LocalPort, FieldType.FTU32, false, 0, 1));
            data.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPNetMask));
            data.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPGateway));
            // Mirrors the read-side inversion, so UseStaticIP 1 is written as 0.
            data.AddRange(DeviceDataParse.ObjectToBytes(
                Convert.ToInt32(!Convert.ToBoolean(obj.NetWorkList[0].UseStaticIP)), FieldType.FTI32, false, 0, 1));
            data.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].ServerIP, 64, true));

            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].ServerPort, FieldType.FTI32, false, 0, 1));
            data.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPDnsServer));
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].WorkMode, FieldType.FTU32, false, 0, 1));
            // AutoUpload goes out as a 16-bit 1 or 0, and the reader treats only 1 as true.
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].AutoUpload ? 1 : 0, FieldType.FTI16, false, 0, 1));

            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].DeviceID, FieldType.FTI16, false, 0, 1));
            data.AddRange(DeviceDataParse.StringToBytes(obj.Name, 20, true));


            // Must divide the same way as on read so that each port's sockets are taken from the
            // same flat index range.
            int SocketCountPerCOM = obj.SocketList.Length / obj.ComList.Length;


            for (int i = 0; i < obj.ComList.Length; i++)
            {
                // The layout keeps one login mode, local port and connection flag per port, so
                // only each port's first socket supplies them; the values on its other sockets are
                // not written.
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * SocketCountPerCOM].WorkMode,
                    FieldType.FTI32, false, 0, 1));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * SocketCountPerCOM].LocalPort,
                    FieldType.FTI32, false, 0, 1));

                for (int j = 0; j < SocketCountPerCOM; j++)
                {
                    data.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * SocketCountPerCOM + j].PeerName, FieldType.String, false, 64, 1));
                    data.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * SocketCountPerCOM + j].PeerPort, FieldType.FTI32, false, 0, 1));
                }

                data.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(obj.SocketList[i * SocketCountPerCOM].UseSocket)),
                    FieldType.FTI32, false, 0, 1));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Baudrate, FieldType.FTI32, false, 0, 1));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Databit, FieldType.FTI32, false, 0, 1));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Parity, FieldType.FTI32, false, 0, 1));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Stopbit, FieldType.FTI32, false, 0, 1));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].FlowCtrl, FieldType.FTI32, false, 0, 1));

                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].IntervalTimeout, FieldType.FTU32, false, 0, 1));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].MaxFrameLength, FieldType.FTU32, false, 0, 1));
                // Sixteen zero bytes fill the reserved area that the reader skips.
                data.AddRange(new byte[16]);

                // Both modes are written as 16-bit values here, matching what the reader expects
                // for this layout.
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].WorkMode, FieldType.FTI16, false, 0, 1));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].ComForwardingMode, FieldType.FTI16, false, 0, 1));
            }


            // Wi-Fi strings are padded or cut to the same 32- and 64-byte widths the reader uses.
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].NetWorkType, FieldType.FTI32, false, 0, 1));
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].APChannel, FieldType.FTI32, false, 0, 1));
            data.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].APSSID, 32, true));
            data.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].APPwd, 64, true));
            data.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].STASSID, 32, true));
            data.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].STAPwd, 64, true));

            #region 注册包
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].RegisterType, FieldType.FTU32, false, 0, 1));


            // A zeroed 40-byte slot receives the encoded payload, cut to 40 bytes. A 12-byte
            // payload fills 12 bytes and leaves 28 zeros; a 50-byte one keeps its first 40.
            byte[] tmp = new byte[40];
            byte[] registerTmp = BaseDeviceObject.RegisterToBytes(obj.NetWorkList[0].RegisterType,
                obj.NetWorkList[0].RegisterData);
            int tmplen = registerTmp.Length;
            if (tmplen > tmp.Length)
            {
                tmplen = tmp.Length;
            }
            Array.Copy(registerTmp, tmp, tmplen);

            // The length written is the number of bytes actually placed in the slot, not the
            // RegisterLength held on the object.
            data.AddRange(DeviceDataParse.ObjectToBytes(tmplen, FieldType.FTU32, false, 0, 1));
            data.AddRange(tmp);


            #endregion

            #region 心跳包
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveSwitch, FieldType.FTI16, false, 0, 1));
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepPackType, FieldType.FTI16, false, 0, 1));
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveTime, FieldType.FTU32, false, 0, 1));

            // The heartbeat payload is packed into its own 40-byte slot the same way as the
            // register payload.
            tmp = new byte[40];
            registerTmp = BaseDeviceObject.KeepliveToBytes(obj.NetWorkList[0].KeepPackType,
                obj.NetWorkList[0].KeeplivePack);
            tmplen = registerTmp.Length;
            if (tmplen > tmp.Length)
            {
                tmplen = tmp.Length;
            }
            Array.Copy(registerTmp, tmp, tmplen);

            // Stands where the reader takes KeepPackLen, so the stored length always equals the
            // bytes placed in the slot, at most 40.
            data.AddRange(DeviceDataParse.ObjectToBytes(tmplen, FieldType.FTI32, false, 0, 1));
            data.AddRange(tmp);

            #endregion

            return data.ToArray();
        }

        /// <summary>
        /// Builds the V2 layout in the order SettingFromBytesV2 reads it, with no password prefix
        /// and with one register packet per COM port.
        /// </summary>
        private byte[] SettingToBytesV2(BaseDeviceObject obj)
        {
            List<byte> data = new List<byte>();
            // UseStaticIP is written as stored, matching the reader, which does not invert it in
            // this layout.
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].UseStaticIP, FieldType.FTI32, false, 0, 1));
            data.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPAddr));
            data.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPNetMask));
            data.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPGateway));
            data.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPDnsServer));

            #region 心跳包
            // Heartbeat switch, type and time are each widened to 32 bits, matching the reader's
            // 32-bit reads.
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveSwitch, FieldType.FTI32, false, 0, 1));
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepPackType, FieldType.FTI32, false, 0, 1));
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveTime, FieldType.FTI32, false, 0, 1));

            byte[] tmp = new byte[40];
            byte[] registerTmp = BaseDeviceObject.KeepliveToBytes(obj.NetWorkList[0].KeepPackType,
                obj.NetWorkList[0].KeeplivePack);
            int tmplen = registerTmp.Length;
            if (tmplen > tmp.Length)
            {
                tmplen = tmp.Length;
            }
            Array.Copy(registerTmp, tmp, tmplen);
            // The clamped payload length takes the place of KeepPackLen, followed by the 40-byte
            // slot.
            data.AddRange(DeviceDataParse.ObjectToBytes(tmplen, FieldType.FTI32, false, 0, 1));
            data.AddRange(tmp);
            #endregion

            int SocketCountPerCOM = obj.SocketList.Length / obj.ComList.Length;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Baudrate, FieldType.FTI32, false, 0, 1));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Databit, FieldType.FTI32, false, 0, 1));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Parity, FieldType.FTI32, false, 0, 1));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Stopbit, FieldType.FTI32, false, 0, 1));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].FlowCtrl, FieldType.FTI32, false, 0, 1));

                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].IntervalTimeout, FieldType.FTU32, false, 0, 1));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].MaxFrameLength, FieldType.FTU32, false, 0, 1));
                data.AddRange(new byte[16]);

                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].WorkMode, FieldType.FTI32, false, 0, 1));

                // As in the 552 layout, only the first socket of each port supplies the per-port
                // login mode, local port and connection flag.
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * SocketCountPerCOM].WorkMode, FieldType.FTI32, false, 0, 1));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * SocketCountPerCOM].LocalPort, FieldType.FTI32, false, 0, 1));
                // The connection flag is inverted on write, undoing the inversion applied when it
                // was read.
                data.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(obj.SocketList[i * SocketCountPerCOM].UseSocket)),
                    FieldType.FTI32, false, 0, 1));

                for (int j = 0; j < SocketCountPerCOM; j++)
                {
                    data.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * SocketCountPerCOM + j].PeerName, FieldType.String, false, 64, 1));
                    data.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * SocketCountPerCOM + j].PeerPort, FieldType.FTI32, false, 0, 1));
                }

                // Forwarding mode goes after the peer list, where SettingFromBytesV2 expects it.
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].ComForwardingMode, FieldType.FTI32, false, 0, 1));

                #region 注册包                
                // The register switch is written as 1 or 0 and comes back as a bool on read.
                data.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(obj.ComList[i].RegisterSwitch), FieldType.FTI32, false, 0, 1));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].RegisterType, FieldType.FTI32, false, 0, 1));

                // Each port gets a fresh zeroed slot, so bytes from one port's payload never carry
                // into the next.
                tmp = new byte[40];
                registerTmp = BaseDeviceObject.RegisterToBytes(obj.ComList[i].RegisterType,
                    obj.ComList[i].RegisterData);
                tmplen = registerTmp.Length;
                if (tmplen > tmp.Length)
                {
                    tmplen = tmp.Length;
                }
                Array.Copy(registerTmp, tmp, tmplen);

                // The written length is the clamped byte count, so a payload over 40 bytes is
                // stored as length 40.
                data.AddRange(DeviceDataParse.ObjectToBytes(tmplen, FieldType.FTI32, false, 0, 1));
                data.AddRange(tmp);
                #endregion

            }

            return data.ToArray();
        }

        /// <summary>
        /// Returns nine fixed rates from 1200 to 115200 whatever version is passed; each key equals
        /// its display text.
        /// </summary>
        private List<KeyValuePair<int, string>> GetBaudrateList(string version)
        {
            List<KeyValuePair<int, string>> result = new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(1200, "1200"),
                new KeyValuePair<int, string>(2400, "2400"),
                new KeyValuePair<int, string>(4800, "4800"),
                new KeyValuePair<int, string>(9600, "9600"),
                new KeyValuePair<int, string>(19200, "19200"),
                new KeyValuePair<int, string>(28800, "28800"),
                new KeyValuePair<int, string>(38400, "38400"),
                new KeyValuePair<int, string>(57600, "57600"),
                new KeyValuePair<int, string>(115200, "115200")
            };

            return result;
        }

        /// <summary>
        /// Keys 0, 1 and 2 stand for none, odd and even parity, shown in the current UI language.
        /// </summary>
        private List<KeyValuePair<int, string>> GetParityList()
        {
            List<KeyValuePair<int, string>> result = new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("Common.No")),
                new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.OddCheck")),
                new KeyValuePair<int, string>(2, MultiLanguageHelper.GetMultiLanguage("Common.EvenCheck"))
            };

            return result;
        }

        /// <summary>
        /// The key is a code, not a bit count: key 2 is shown as 1.5 stop bits and key 3 as 2.
        /// </summary>
        private List<KeyValuePair<int, string>> GetStopbitList()
        {
            List<KeyValuePair<int, string>> result = new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(1, "1"),
                new KeyValuePair<int, string>(2, "1.5"),
                new KeyValuePair<int, string>(3, "2")
            };

            return result;
        }

        /// <summary>
        /// When VersionCompare("5.0", version) returns false, 6 and 7 data bits are offered before
        /// 8; otherwise 8 is the only choice.
        /// </summary>
        private List<KeyValuePair<int, string>> GetDatabitList(string version)
        {
            List<KeyValuePair<int, string>> result = new List<KeyValuePair<int, string>>();

            if (!DeviceSettingManager.Singleton.VersionCompare("5.0", version))
            {
                result.Add(new KeyValuePair<int, string>(6, "6"));
                result.Add(new KeyValuePair<int, string>(7, "7"));
            }

            result.Add(new KeyValuePair<int, string>(8, "8"));

            return result;
        }

        /// <summary>
        /// The keys are 0, 1 and 2, but they show the texts ComWorkType1, ComWorkType5 and
        /// ComWorkType7, so a key does not match the number in its text.
        /// </summary>
        private List<KeyValuePair<int, string>> GetComForwardingModeList()
        {
            List<KeyValuePair<int, string>> result = new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType1")),
                new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType5")),
                new KeyValuePair<int, string>(2, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType7"))
            };
            return result;
        }

        /// <summary>
        /// Attaches the same choice lists as GetParam, then reads status in one of two ways chosen
        /// by version.
        /// </summary>
        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            obj.BaudrateList = GetBaudrateList(obj.Version);
            obj.ParityList = GetParityList();
            obj.StopBitList = GetStopbitList();
            obj.DataBitList = GetDatabitList(obj.Version);

            // StatusDataLength is set on every call, before the read, so one handler used for
            // devices on both sides of the version check does not keep the previous device's
            // length.
            if (DeviceSettingManager.Singleton.VersionCompare("5.1", obj.Version))
            {
                StatusDataLength = 136;
                return GetStatusParamV4(obj);
            }
            else
            {
                StatusDataLength = 132;
                return base.GetStatusParam(obj);
            }
        }
    }
}
