/*
 * Reads and writes the settings of another device model, decoding and building its setting block
 * field by field. GetParam fetches the block by MAC, decodes it with SettingFromBytes into obj's
 * network, socket, serial-port and name fields, and attaches a baud rate list. SetParam encodes
 * obj back with SettingToBytes and sends it. Both directions follow the same field order, with a
 * per-port group repeated for each ComList entry, so a field added or moved in one method must be
 * matched in the other. The encoder also writes a leading password integer and a trailing password
 * string that the decoder does not read.
 */
using System;
using System.Collections.Generic;
using LanraBex.Entity;

namespace LanraBex.Windows.Setting
{
    /// <summary>
    /// S1TU08端口配置(S0)/S1TU08T02S01
    /// </summary>
    public class S1TU08T02S01Handler:BaseSettingHandler
    {
        public S1TU08T02S01Handler()
            : base()
        {
            this.ModelId = 5887;
            this.SettingDataLength = 256;
            this.StatusDataLength = 144;
        }

        /// <summary>
        /// 得到设备参数
        /// </summary>
        public override bool GetParam(BaseDeviceObject obj)
        {
            // A null device returns false without any device exchange.
            if (obj==null)
            {
                return false;
            }

            // A null block means the read failed, and GetParam returns false before obj is
            // touched.
            byte[] settingData = GetC2000SettingV2(obj.MAC, 2000, null, 1);
            if (settingData==null)
            {
                return false;
            }

            // obj is filled in place; the baud rate list is attached only after decoding finishes.
            this.SettingFromBytes(settingData, obj);

            // 根据硬件命令表派生的接口波特率列表
            obj.BaudrateList = GetBaudrateList();

            return true;
        }

        /// <summary>
        /// 全流程兼容v231以上程序
        /// </summary>
        private void SettingFromBytes(byte[] data, BaseDeviceObject obj)
        {
            // Decoding starts at offset 4, skipping the leading Int32 that SettingToBytes fills
            // with obj.VerifyPassword. Each Read call advances start past the field it consumes.
            int start = 4;
            NetWorkParameters net = new NetWorkParameters();
            net.CanSetIOParam = true;
            // IP fields arrive as unsigned 32-bit values and are turned into dotted strings.
            net.IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref start));
            net.LocalPort = DeviceDataParse.ReadInt32(data, ref start);
            net.IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref start));
            net.IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref start));
            // The device field holds the opposite flag. A stored 0 gives UseStaticIP 1, and any
            // nonzero value gives 0. SettingToBytes inverts it back the same way.
            net.UseStaticIP = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref start)));
            // Fixed-width text field of 64 bytes; the device name below takes 20 bytes.
            net.ServerIP = DeviceDataParse.ReadString(data, ref start, 64);
            net.ServerPort = DeviceDataParse.ReadInt32(data, ref start);
            net.IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref start));
            net.WorkMode = DeviceDataParse.ReadUInt32(data, ref start);
            net.AutoUpload = DeviceDataParse.ReadInt16(data, ref start) == 1;
            net.DeviceID = DeviceDataParse.ReadUInt16(data, ref start);
            obj.Name = DeviceDataParse.ReadString(data, ref start, 20);

            // 模式参数复制
            net.ModbusPort = net.LocalPort;
            net.ModbusID = net.ModbusID;
            // Only the first network entry is filled by this decoder.
            obj.NetWorkList[0] = net;

            // Sockets are grouped by port. Each ComList entry owns m_socketCount consecutive
            // entries of SocketList, starting at i*m_socketCount. For example, 8 sockets over 2
            // ports gives 4 each, and port 1 uses indices 4 to 7. Integer division drops any
            // leftover sockets. ComList must not be empty, or the division throws.
            int m_socketCount = obj.SocketList.Length / obj.ComList.Length;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                // Each port group opens with one work mode and one local port shared by all of its
                // sockets. Then each socket gets a 64-byte peer name and an Int32 peer port.
                int wMode = DeviceDataParse.ReadInt32(data, ref start);
                int lPort = DeviceDataParse.ReadInt32(data, ref start);

                for (int j = 0; j < m_socketCount; j++)
                {
                    SocketParameters socket = new SocketParameters();
                    socket.ComIndex = i;
                    socket.WorkMode = wMode;
                    socket.LocalPort = lPort;
                    socket.PeerName = DeviceDataParse.ReadString(data, ref start, 64);
                    socket.PeerPort = DeviceDataParse.ReadInt32(data, ref start);
                    obj.SocketList[i * m_socketCount + j] = socket;
                }

                // One use flag per port, inverted like UseStaticIP and copied to every socket of
                // that port.
                int uSocket = Convert.ToInt32(!System.Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref start)));
                for (int j = 0; j < m_socketCount; j++)
                {
                    obj.SocketList[i * m_socketCount + j].UseSocket = uSocket;
                }

                ComParameters com = new ComParameters();
                com.ComIndex = i;
                com.Baudrate = DeviceDataParse.ReadInt32(data, ref start);
                com.Databit = DeviceDataParse.ReadInt32(data, ref start);
                com.Parity = DeviceDataParse.ReadInt32(data, ref start);
                com.Stopbit = DeviceDataParse.ReadInt32(data, ref start);
                com.FlowCtrl = DeviceDataParse.ReadInt32(data, ref start);
                com.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref start);
                com.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref start);
                // These 16 bytes are skipped; the encoder writes 16 zero bytes in the same place.
                start += 16;
                com.WorkMode = DeviceDataParse.ReadInt32(data, ref start);
                com.ComForwardingMode = DeviceDataParse.ReadInt32(data, ref start);
                obj.ComList[i] = com;
            }


            // The register block holds a switch, a type and a declared length, followed by a fixed
            // 40-byte data area.
            net.CanSetRegisterType = true;
            net.CanSetRegisterSwitch = true;
            net.RegisterSwitch = DeviceDataParse.ReadInt32(data, ref start);
            net.RegisterType = DeviceDataParse.ReadInt32(data, ref start);
            net.RegisterLength = DeviceDataParse.ReadInt32(data, ref start);
            // Only as many bytes as the declared length, capped at 40, are taken. For example, a
            // length of 12 reads 12 bytes, and the later step skips the other 28 to reach the
            // keep-alive fields.
            int length = 40;
            if (net.RegisterLength < length)
            {
                length = net.RegisterLength;
            }
            byte[] bytesKeepLive = DeviceDataParse.ReadBytes(data, ref start, length);
            // Type 0 turns the bytes into space-separated hex pairs; any other type decodes them
            // as ASCII text.
            if (net.RegisterType == 0)
            {
                net.RegisterData = BitConverter.ToString(bytesKeepLive).Replace("-", " ");
            }
            else
            {
                net.RegisterData = System.Text.Encoding.ASCII.GetString(bytesKeepLive);
            }
            // Moves past the unused part of the 40-byte area so the next read starts at the
            // keep-alive switch.
            start += 40 - length;


            net.CanSetKeeplive = true;
            // The switch and packet type are stored as Int32 on the device and narrowed to ushort
            // here.
            net.KeepliveSwitch = (ushort)DeviceDataParse.ReadInt32(data, ref start);
            net.KeepPackType = (ushort)DeviceDataParse.ReadInt32(data, ref start);
            net.KeepliveTime = DeviceDataParse.ReadUInt32(data, ref start);
            net.KeepPackLen = DeviceDataParse.ReadUInt32(data, ref start);
            // The same cap of 40 applies to the keep-alive packet. No skip follows it, because the
            // decoder reads nothing after this field.
            length = 40;
            if (net.KeepPackLen < length)
            {
                length = (int)net.KeepPackLen;
            }
            bytesKeepLive = DeviceDataParse.ReadBytes(data, ref start, length);
            if (net.KeepPackType == 0)
            {
                net.KeeplivePack = BitConverter.ToString(bytesKeepLive).Replace("-", " ");
            }
            else
            {
                net.KeeplivePack = System.Text.Encoding.ASCII.GetString(bytesKeepLive);
            }
        }

        /// <summary>
        /// 设置设备参数
        /// </summary>
        public override bool SetParam(BaseDeviceObject obj)
        {
            // A null device returns false before anything is encoded.
            if (obj==null)
            {
                return false;
            }

            byte[] settingData=this.SettingToBytes(obj);

            // The block is encoded, then sent, and the result of the send is returned.
            return SetC2000SettingV2(obj.MAC, settingData, 2000,1, true, 4);
        }

        /// <summary>
        /// 全流程兼容v231以上程序
        /// </summary>
        private byte[] SettingToBytes(BaseDeviceObject obj)
        {
            // Each field is appended as its byte image through DeviceDataParse, in exactly the
            // order SettingFromBytes reads it.
            List<byte> bufferList = new List<byte>();
            // The leading password integer fills the 4 bytes that the decoder skips.
            bufferList.AddRange(DeviceDataParse.ObjectToBytes(obj.VerifyPassword, FieldType.Int32));
            bufferList.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPAddr));
            bufferList.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].LocalPort, FieldType.Int32));
            bufferList.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPNetMask));
            bufferList.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPGateway));
            // Inverted again, so the device receives 0 when UseStaticIP is nonzero and 1 when it
            // is 0.
            bufferList.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!System.Convert.ToBoolean(obj.NetWorkList[0].UseStaticIP)), FieldType.Int));
            bufferList.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].ServerIP, 64, true));
            bufferList.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].ServerPort, FieldType.Int));
            bufferList.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPDnsServer));
            bufferList.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].WorkMode, FieldType.Int32));
            bufferList.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].AutoUpload?1:0, FieldType.Int16));
            bufferList.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].DeviceID, FieldType.Int16));
            bufferList.AddRange(DeviceDataParse.StringToBytes(obj.Name, 20, true));

            // Uses the same per-port grouping of SocketList as the decoder.
            int m_socketCount = obj.SocketList.Length / obj.ComList.Length;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                // The port-wide work mode and local port come from the port's first socket; the
                // other sockets' values for these fields are not written.
                bufferList.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * m_socketCount].WorkMode, FieldType.Int));
                bufferList.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * m_socketCount].LocalPort, FieldType.Int));
                for (int j = 0; j < m_socketCount; j++)
                {
                    bufferList.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * m_socketCount + j].PeerName, FieldType.String, false, 64));
                    bufferList.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * m_socketCount + j].PeerPort, FieldType.Int));
                }

                // 以处理passive只能用第一个socket的问题
                bufferList.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!System.Convert.ToBoolean(obj.SocketList[i * m_socketCount].UseSocket)), FieldType.Int));
                // Serial-line settings follow the use flag, in the decoder's order.
                bufferList.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Baudrate, FieldType.Int));
                bufferList.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Databit, FieldType.Int));
                bufferList.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Parity, FieldType.Int));
                bufferList.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Stopbit, FieldType.Int));
                bufferList.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].FlowCtrl, FieldType.Int));
                bufferList.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].IntervalTimeout, FieldType.Int32));
                bufferList.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].MaxFrameLength, FieldType.Int32));
                // 16 zero bytes fill the gap that the decoder skips.
                bufferList.AddRange(new byte[16]);
                bufferList.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].WorkMode, FieldType.Int));
                bufferList.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].ComForwardingMode, FieldType.Int));
            }

            // The register switch and type are written here; the length and data area follow.
            bufferList.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].RegisterSwitch, FieldType.Int32));
            bufferList.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].RegisterType, FieldType.Int32));

            // The register data is converted by type, cut to 40 bytes and padded with zeros. The
            // length written is the length after the cut: 50 source bytes give length 40, and 12
            // bytes give length 12 followed by 28 zeros.
            byte[] keeplivedata = new byte[40];
            byte[] temp = BaseDeviceObject.RegisterToBytes(obj.NetWorkList[0].RegisterType, obj.NetWorkList[0].RegisterData);
            int length = temp.Length;
            if (length > keeplivedata.Length)
            {
                length = keeplivedata.Length;
            }
            Array.Copy(temp, keeplivedata, length);
            bufferList.AddRange(DeviceDataParse.ObjectToBytes(length, FieldType.Int32));
            bufferList.AddRange(keeplivedata);

            bufferList.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveSwitch, FieldType.Int32));
            bufferList.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepPackType, FieldType.Int32));
            bufferList.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveTime, FieldType.Int32));
            // A fresh 40-byte buffer is used, so no register bytes carry over into the keep-alive
            // area, which follows the same cut-and-pad rule.
            keeplivedata = new byte[40];
            temp = BaseDeviceObject.KeepliveToBytes((int)obj.NetWorkList[0].KeepPackType, obj.NetWorkList[0].KeeplivePack);
            length = temp.Length;
            if (length > keeplivedata.Length)
            {
                length = keeplivedata.Length;
            }
            Array.Copy(temp, keeplivedata, length);
            bufferList.AddRange(DeviceDataParse.ObjectToBytes(length, FieldType.Int));
            bufferList.AddRange(keeplivedata);

            // A trailing 20-byte password string that SettingFromBytes never reads.
            bufferList.AddRange(DeviceDataParse.StringToBytes(obj.StrVerifyPassword, 20, false));

            return bufferList.ToArray();
        }
        /// <summary>
        /// 得到状态数据
        /// </summary>
        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            // Status is read with the base class's V3 status reader.
            return GetStatusParamV3(obj);
        }

        /// <summary>
        /// 接口波特率列表
        /// </summary>
        private List<KeyValuePair<int, string>> GetBaudrateList()
        {
            //根据DOC-TH_EM-S1TU08_XX_YY_ZZ_V5.0_20130731_2162C2000命令交互表.doc的16.4.1	设置端口为异步串口模式
            return new List<KeyValuePair<int, string>>()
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

    }
}
