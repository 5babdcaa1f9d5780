/*
 * Reads and writes the configuration and live status of a device that has one network interface
 * and several serial ports, each port carrying six socket slots. GetParam fetches the network
 * record (index 0) and then one record per serial port (index i + 1), and decodes them into the
 * shared BaseDeviceObject. SetParam encodes the same object back into records of the same layout
 * and sends them in the same order. GetStatusParam uses shorter, fixed-size status records. The
 * decode and encode helpers walk the bytes with a running position, so the order of fields in each
 * pair must stay identical.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Entity;
using System.Collections;

namespace LanraBex.Windows.Setting
{
    /// <summary>
    /// Handler for model 4378 that maps the device's binary setting and status records to and from
    /// NetWorkList[0], ComList and SocketList on a BaseDeviceObject.
    /// </summary>
    public class B3KHE0801CB1Handler : BaseSettingHandler
    {
        /// <summary>
        /// The full serial record decoded by ComParamFromBytes ends exactly at byte 1076. That is 4
        /// index + 28 line settings + 16 reserved + 16 mode fields + 408 socket slots + 20
        /// forwarding/register fields + 40 register bytes + 4 switch bits + 8 HTTP ints + 520 text
        /// bytes + 12 timer ints, which matches SettingDataLength.
        /// </summary>
        public B3KHE0801CB1Handler()
        {
            this.ModelId = 4378;
            this.SettingDataLength = 1076;
        }

        /// <summary>
        /// Returns false on a null object or when any read returns null. Otherwise it fills
        /// network, serial and socket data plus the option lists the UI offers.
        /// </summary>
        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            //读取网络配置
            byte[] data = this.GetC2000SettingByIndexV2(obj.MAC, 0 , 2000,0);
            if (data == null)
            {
                return false;
            }
            NetParamFromBytes(data, obj);
            System.Threading.Thread.Sleep(20);
            //读取串口配置
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                // Up to three attempts per port. A reply is accepted only when its leading Int32
                // echoes the requested index, with a 100 ms pause between attempts.
                for (int j = 0; j < 3; j++)
                {
                    data = this.GetC2000SettingByIndexV2(obj.MAC, i + 1, 2000, 0);
                    if (data == null)
                    {
                        return false;
                    }
                    int pos = 0;
                    // The first four bytes of every record hold its index, which is why the parse
                    // helpers start at pos = 4.
                    int index = DeviceDataParse.ReadInt32(data, ref pos);
                    if (index == i + 1)
                    {
                        ComParamFromBytes(data, obj, i);
                        break;
                    }
                    System.Threading.Thread.Sleep(100);
                }

            }

            //其他参数
            obj.BaudrateList = this.GetBaudrateList();
            obj.StopBitList = this.GetStopbitList();
            obj.ParityList = this.GetParityList();
            obj.DataBitList = this.GetDatabitList();
            //拓展工作类型
            if (obj.ComList[0].CanSetHttpMQTTParam)
            {
                obj.SocketWorkTypeList = this.GetSocketWorkTypeList();
                obj.ComForwardingModeList = this.GetComForwardingModeList();
            }

            return true;
        }

        /// <summary>
        /// Layout after the 4-byte index: UseStaticIP, four IPv4 addresses, keepalive switch, type,
        /// time and pack length (4 bytes each), giving pos 40. Then a fixed 40-byte pack area ends
        /// at pos 80. The optional MQTT block adds 4 + 4 + 4 × 100 = 408 bytes.
        /// </summary>
        private void NetParamFromBytes(byte[] data, BaseDeviceObject obj)
        {
            int pos = 4;
            // The entry is replaced, not updated, so any earlier values in NetWorkList[0] are
            // discarded.
            obj.NetWorkList[0] = new NetWorkParameters();
            obj.NetWorkList[0].UseStaticIP = DeviceDataParse.ReadInt32(data, ref pos);
            // The addresses are read with the flag false and turned into dotted strings.
            // NetParamToBytes writes them back with IPStringToBytes in the same order.
            obj.NetWorkList[0].IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));
            obj.NetWorkList[0].IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));
            obj.NetWorkList[0].IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));
            obj.NetWorkList[0].IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));
            obj.NetWorkList[0].CanSetKeeplive = true;
            obj.NetWorkList[0].KeepliveSwitch = (ushort)DeviceDataParse.ReadInt32(data, ref pos);
            obj.NetWorkList[0].KeepPackType = (ushort)DeviceDataParse.ReadInt32(data, ref pos);
            obj.NetWorkList[0].KeepliveTime = DeviceDataParse.ReadUInt32(data, ref pos);
            obj.NetWorkList[0].KeepPackLen = DeviceDataParse.ReadUInt32(data, ref pos);
            int rlen = 40;
            // All 40 bytes are consumed even when the pack is shorter, so the following fields
            // stay aligned.
            byte[] kpdata = DeviceDataParse.ReadBytes(data, ref pos, rlen);
            if (obj.NetWorkList[0].KeepPackLen > 0)
            {
                // The declared length is clipped to the 40 available bytes. For example, a
                // KeepPackLen of 50 yields 40 bytes and a length of 3 yields 3.
                int keepPackLen = (int)Math.Min(obj.NetWorkList[0].KeepPackLen, (uint)kpdata.Length);
                byte[] keepPackData = new byte[keepPackLen];
                Array.Copy(kpdata, keepPackData, keepPackData.Length);

                // Type 0 renders the bytes as spaced hex, so 0x41 0x42 becomes "41 42". Any other
                // type decodes them as ASCII, so the same bytes become "AB".
                if (obj.NetWorkList[0].KeepPackType == 0)
                {
                    obj.NetWorkList[0].KeeplivePack = BitConverter.ToString(keepPackData).Replace("-", " ");
                }
                else
                {
                    obj.NetWorkList[0].KeeplivePack = System.Text.Encoding.ASCII.GetString(keepPackData);
                }
            }

            //b2k需要的版本信息
            if (data.Length >= 488)
            {
                obj.NetWorkList[0].CanSetMQTTParam = true;
                obj.NetWorkList[0].SocketSwitch = DeviceDataParse.ReadInt32(data, ref pos);
                obj.NetWorkList[0].MQTTType = DeviceDataParse.ReadInt32(data, ref pos);
                obj.NetWorkList[0].MQTTURL = DeviceDataParse.ReadString(data, ref pos, 100);
                obj.NetWorkList[0].MQTTUserName = DeviceDataParse.ReadString(data, ref pos, 100);
                obj.NetWorkList[0].MQTTPassword = DeviceDataParse.ReadString(data, ref pos, 100);
                obj.NetWorkList[0].MQTTClientID = DeviceDataParse.ReadString(data, ref pos, 100);
            }

        }

        /// <summary>
        /// Decodes one serial record into ComList[comIndex] and the six SocketList slots starting
        /// at comIndex * 6. For example, comIndex 1 fills slots 6 to 11.
        /// </summary>
        private void ComParamFromBytes(byte[] data, BaseDeviceObject obj, int comIndex)
        {
            int pos = 4;
            obj.ComList[comIndex] = new ComParameters();
            var comParam = obj.ComList[comIndex];
            comParam.ComIndex = comIndex;
            comParam.Baudrate = DeviceDataParse.ReadInt32(data, ref pos);
            comParam.Databit = DeviceDataParse.ReadInt32(data, ref pos);
            comParam.Parity = DeviceDataParse.ReadInt32(data, ref pos);
            comParam.Stopbit = DeviceDataParse.ReadInt32(data, ref pos);
            comParam.FlowCtrl = DeviceDataParse.ReadInt32(data, ref pos);//保留数据
            comParam.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref pos);
            comParam.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref pos);
            // Skips the 16 reserved bytes. ComParamToBytes fills the same place with four zero
            // values.
            pos += 16;//保留数据
            comParam.WorkMode = DeviceDataParse.ReadInt32(data, ref pos);
            //Socket类型
            int workMode = DeviceDataParse.ReadInt32(data, ref pos);
            //TCP服务器/UDP模式通用监听端口
            int localPort = DeviceDataParse.ReadInt32(data, ref pos);
            //0是启用，1是禁止，颠倒，使用时需要颠倒回来
            int useSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref pos)));
            // Socket type, local port and the enable flag appear once per port and are copied into
            // all six slots. Only name and port are stored per slot, as 64 + 4 = 68 bytes each,
            // 408 bytes in total.
            for (int j = 0; j < 6; j++)
            {
                int index = comIndex * 6 + j;
                //SOCKET数据
                obj.SocketList[index] = new SocketParameters();
                var socParam = obj.SocketList[index];
                socParam.ComIndex = comIndex;
                socParam.WorkMode = workMode;
                socParam.LocalPort = localPort;
                socParam.UseSocket = useSocket;
                socParam.PeerName = DeviceDataParse.ReadString(data, ref pos, 64);
                socParam.PeerPort = DeviceDataParse.ReadInt32(data, ref pos);
            }
            comParam.ComForwardingMode = DeviceDataParse.ReadInt32(data, ref pos);
            comParam.DataCache = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref pos));
            //强制启用数据缓存
            comParam.DataCacheVisibility = System.Windows.Visibility.Visible;
            comParam.RegisterSwitch = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref pos));
            comParam.RegisterType = DeviceDataParse.ReadInt32(data, ref pos);
            //串口注册包长度
            comParam.RegisterLength = DeviceDataParse.ReadInt32(data, ref pos);
            int rlen2 = 40;
            // The full 40-byte area is always consumed so that the switch bits and HTTP/MQTT
            // fields that follow keep their offsets.
            byte[] kpdata = DeviceDataParse.ReadBytes(data, ref pos, rlen2);
            // Only a length from 0 to 39 narrows the slice. A negative value, or a value of 40 or
            // more, keeps all 40 bytes. For example, a length of 6 keeps the first 6 bytes.
            if (comParam.RegisterLength >= 0 && comParam.RegisterLength < rlen2)
            {
                rlen2 = comParam.RegisterLength;
            }
            //子模块序列号因为长度会变化，不能使用动态长度读取
            if (comParam.RegisterType == 0)
            {
                comParam.RegisterData = BitConverter.ToString(kpdata, 0, rlen2).Replace("-", " ");
            }
            else
            {
                comParam.RegisterData = System.Text.Encoding.ASCII.GetString(kpdata, 0, rlen2);
            }
            comParam.CanSetHttpMQTTParam = true;
            comParam.ExtParamVisible = System.Windows.Visibility.Visible;
            //11-22新增MQTT/HTTP模式连接开关4字节
            byte[] SwitchData = DeviceDataParse.ReadBytes(data, ref pos, 4);
            // The four bytes are reversed before building the BitArray, so bit j comes from the
            // low bits of the last byte received. For example, the bytes 00 00 00 05 switch on
            // slots 0 and 2.
            Array.Reverse(SwitchData);
            BitArray bitArray = new BitArray(SwitchData);
            // Only bits 0 to 5 are used, one for each socket slot of this port.
            for (int j = 0; j < 6; j++)
            {
                int index = comIndex * 6 + j;
                var socParam = obj.SocketList[index];
                socParam.CanSetConnSwitch = true;
                socParam.ConnSwitch = bitArray.Get(j);
            }
            comParam.IsRemoveHttpHead = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref pos));
            comParam.HttpMethod = DeviceDataParse.ReadInt32(data, ref pos);
            comParam.HttpURL = DeviceDataParse.ReadString(data, ref pos, 120);
            comParam.HttpHead = DeviceDataParse.ReadString(data, ref pos, 200);
            comParam.MQTTUpTopic = DeviceDataParse.ReadString(data, ref pos, 100);
            comParam.MQTTDownTopic = DeviceDataParse.ReadString(data, ref pos, 100);
            comParam.HeadTimeOut = DeviceDataParse.ReadInt32(data, ref pos);
            comParam.AliveTime = DeviceDataParse.ReadInt32(data, ref pos);
            comParam.CacheValidTime = DeviceDataParse.ReadInt32(data, ref pos);
        }

        /// <summary>
        /// Sends the network record first and then each serial record in port order. It stops and
        /// returns false at the first failed write, so later ports are not written after a failure.
        /// </summary>
        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            //网络配置
            byte[] data = this.NetParamToBytes(obj);
            if (!SetC2000SettingByIndex(obj.MAC, data, 0, 2000, 0))
            {
                return false;
            }
            //串口配置
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                data = this.ComParamToBytes(obj, i);
                // Only the call for the last port passes true as the final argument. Every earlier
                // call passes false.
                if (!SetC2000SettingByIndex(obj.MAC, data, i + 1, 2000, 0, (i == obj.ComList.Length - 1)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Produces 80 bytes: index 0, UseStaticIP, four addresses, switch, type, time, the copied
        /// pack length and the 40-byte pack area. When CanSetMQTTParam is set, the 408-byte MQTT
        /// block follows and the total is 488.
        /// </summary>
        private byte[] NetParamToBytes(BaseDeviceObject obj)
        {
            List<byte> data = new List<byte>();
            data.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UINT32));
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].UseStaticIP, FieldType.UINT32));
            data.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPAddr));
            data.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPNetMask));
            data.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPGateway));
            data.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPDnsServer));
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveSwitch, FieldType.UINT32));
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepPackType, FieldType.UINT32));
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveTime, FieldType.UINT32));
            byte[] allKeepPack = new byte[40];
            // The pack is converted according to KeepPackType, mirroring the hex/ASCII choice made
            // when reading.
            byte[] keepPack = BaseDeviceObject.KeepliveToBytes(obj.NetWorkList[0].KeepPackType, obj.NetWorkList[0].KeeplivePack);
            int len = keepPack.Length;
            // Packs longer than 40 bytes are cut to 40. The written length is the clipped one, so
            // a 50-byte pack is sent with length 40.
            if (len > allKeepPack.Length)
            {
                len = allKeepPack.Length;
            }
            Array.Copy(keepPack, allKeepPack, len);
            data.AddRange(DeviceDataParse.ObjectToBytes(len, FieldType.UINT32));
            //拷贝到固定长度，如果不够长度，则调用者自动补0
            data.AddRange(allKeepPack);

            //b2k需要的版本信息
            if (obj.NetWorkList[0].CanSetMQTTParam)
            {
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].SocketSwitch, FieldType.UINT32));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].MQTTType, FieldType.UINT32));
                data.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].MQTTURL, 100));
                data.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].MQTTUserName, 100));
                data.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].MQTTPassword, 100));
                data.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].MQTTClientID, 100));
            }
            return data.ToArray();
        }

        /// <summary>
        /// Encodes one serial record in the field order that ComParamFromBytes reads. The leading
        /// index comIndex + 1 matches the index used for the write.
        /// </summary>
        private byte[] ComParamToBytes(BaseDeviceObject obj, int comIndex)
        {
            List<byte> data = new List<byte>();
            data.AddRange(DeviceDataParse.ObjectToBytes(comIndex + 1, FieldType.UINT32));
            ComParameters comParam = obj.ComList[comIndex];
            data.AddRange(DeviceDataParse.ObjectToBytes(comParam.Baudrate, FieldType.UINT32));
            data.AddRange(DeviceDataParse.ObjectToBytes(comParam.Databit, FieldType.UINT32));
            data.AddRange(DeviceDataParse.ObjectToBytes(comParam.Parity, FieldType.UINT32));
            data.AddRange(DeviceDataParse.ObjectToBytes(comParam.Stopbit, FieldType.UINT32));
            data.AddRange(DeviceDataParse.ObjectToBytes(comParam.FlowCtrl, FieldType.UINT32));
            data.AddRange(DeviceDataParse.ObjectToBytes(comParam.IntervalTimeout));
            data.AddRange(DeviceDataParse.ObjectToBytes(comParam.MaxFrameLength));
            data.AddRange(DeviceDataParse.ObjectToBytes(0));
            data.AddRange(DeviceDataParse.ObjectToBytes(0));
            data.AddRange(DeviceDataParse.ObjectToBytes(0));
            data.AddRange(DeviceDataParse.ObjectToBytes(0));

            data.AddRange(DeviceDataParse.ObjectToBytes(comParam.WorkMode, FieldType.UINT32));
            // The first slot of the port supplies the shared socket type, local port and enable
            // flag. All six slots contribute their peer name (64 bytes) and peer port.
            for (int j = 0; j < 6; j++)
            {
                int index = comIndex * 6 + j;
                var socParam = obj.SocketList[index];
                if (j == 0)
                {
                    data.AddRange(DeviceDataParse.ObjectToBytes(socParam.WorkMode, FieldType.UINT32));
                    data.AddRange(DeviceDataParse.ObjectToBytes(socParam.LocalPort, FieldType.UINT32));
                    // The flag is inverted back to the device convention, so UseSocket 1 is sent
                    // as 0.
                    data.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(socParam.UseSocket)), FieldType.UINT32));
                }
                data.AddRange(DeviceDataParse.StringToBytes(socParam.PeerName, 64));
                data.AddRange(DeviceDataParse.ObjectToBytes(socParam.PeerPort, FieldType.UINT32));
            }
            data.AddRange(DeviceDataParse.ObjectToBytes(comParam.ComForwardingMode, FieldType.UINT32));
            data.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(comParam.DataCache), FieldType.UINT32));
            data.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(comParam.RegisterSwitch), FieldType.UINT32));
            data.AddRange(DeviceDataParse.ObjectToBytes(comParam.RegisterType, FieldType.UINT32));
            // Same clipping as the keepalive pack: at most 40 register bytes are copied, and the
            // remainder of the fixed area stays zero.
            byte[] allKeepPack = new byte[40];
            byte[] keepPack = BaseDeviceObject.RegisterToBytes(comParam.RegisterType, comParam.RegisterData);
            int len = keepPack.Length;
            if (len > allKeepPack.Length)
            {
                len = allKeepPack.Length;
            }
            Array.Copy(keepPack, allKeepPack, len);
            data.AddRange(DeviceDataParse.ObjectToBytes(len, FieldType.UINT32));
            //拷贝到固定长度，如果不够长度，则调用者自动补0
            data.AddRange(allKeepPack);

            //新增MQTT/HTTP模式连接开关4字节
            if (comParam.CanSetHttpMQTTParam)
            {
                Byte[] byteInt = new byte[4];
                BitArray bitArray = new BitArray(32);
                for (int j = 0; j < 6; j++)
                {
                    int index = comIndex * 6 + j;
                    var socParam = obj.SocketList[index];
                    // Slot j sets bit j. CopyTo places bits 0 to 7 into the first byte, and the
                    // reversal then moves that byte to the end. For example, switches on slots 0
                    // and 2 produce 00 00 00 05, which the read side decodes back to the same
                    // slots.
                    bitArray.Set(j, socParam.ConnSwitch);
                }
                bitArray.CopyTo(byteInt, 0);
                Array.Reverse(byteInt);
                data.AddRange(byteInt);
                data.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(comParam.IsRemoveHttpHead), FieldType.UINT32));
                data.AddRange(DeviceDataParse.ObjectToBytes(comParam.HttpMethod, FieldType.UINT32));
                data.AddRange(DeviceDataParse.StringToBytes(comParam.HttpURL, 120));
                data.AddRange(DeviceDataParse.StringToBytes(comParam.HttpHead, 200));
                data.AddRange(DeviceDataParse.StringToBytes(comParam.MQTTUpTopic, 100));
                data.AddRange(DeviceDataParse.StringToBytes(comParam.MQTTDownTopic, 100));
                data.AddRange(DeviceDataParse.ObjectToBytes(comParam.HeadTimeOut, FieldType.UINT32));
                data.AddRange(DeviceDataParse.ObjectToBytes(comParam.AliveTime, FieldType.UINT32));
                data.AddRange(DeviceDataParse.ObjectToBytes(comParam.CacheValidTime, FieldType.UINT32));
            }
            return data.ToArray();
        }

        /// <summary>
        /// A status request carries only the record index, encoded as UINT32: 0 for the network, i
        /// + 1 for serial port i.
        /// </summary>
        private byte[] GetRequestData(int index)
        {
            byte[] data = DeviceDataParse.ObjectToBytes(index, FieldType.UINT32);
            return data;
        }

        /// <summary>
        /// Status replies must have an exact length: 20 bytes for the network and 124 bytes per
        /// serial port. Any other length, or a null reply, returns false.
        /// </summary>
        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            //获取网络状态
            int pos1 = 20;
            byte[] data = this.GetC2000StatusData(obj.MAC, pos1, 2000, GetRequestData(0));
            if (data == null || data.Length != pos1)
            {
                return false;
            }
            NetStatusParamFromBytes(data, obj);
            //获取串口状态
            pos1 = 124;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                data = this.GetC2000StatusData(obj.MAC, pos1, 2000, GetRequestData(i + 1));
                if (data == null || data.Length != pos1)
                {
                    return false;
                }
                ComStatusParamFromBytes(data, obj, i);
                System.Threading.Thread.Sleep(10);
            }
            //其他参数
            obj.BaudrateList = this.GetBaudrateList();
            obj.StopBitList = this.GetStopbitList();
            obj.ParityList = this.GetParityList();
            obj.DataBitList = this.GetDatabitList();
            return true;
        }

        /// <summary>
        /// Replaces NetWorkList[0] with a fresh object holding only the four current addresses, so
        /// no keepalive or MQTT values survive a status read.
        /// </summary>
        private void NetStatusParamFromBytes(byte[] data, BaseDeviceObject obj)
        {
            int pos = 4;
            obj.NetWorkList[0] = new NetWorkParameters();
            obj.NetWorkList[0].IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));
            obj.NetWorkList[0].IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));
            obj.NetWorkList[0].IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));
            obj.NetWorkList[0].IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));
        }


        /// <summary>
        /// Unlike the setting record, there are no reserved bytes here. A FlowCtrlStatus int
        /// follows FlowCtrl, and each slot carries a connection status and a numeric peer address
        /// instead of a 64-byte name.
        /// </summary>
        private void ComStatusParamFromBytes(byte[] data, BaseDeviceObject obj, int comIndex)
        {
            int pos = 4;
            obj.ComList[comIndex] = new ComParameters();
            ComParameters comParam = obj.ComList[comIndex];
            comParam.ComIndex = comIndex;
            comParam.Baudrate = DeviceDataParse.ReadInt32(data, ref pos);
            comParam.Databit = DeviceDataParse.ReadInt32(data, ref pos);
            comParam.Parity = DeviceDataParse.ReadInt32(data, ref pos);
            comParam.Stopbit = DeviceDataParse.ReadInt32(data, ref pos);
            comParam.FlowCtrl = DeviceDataParse.ReadInt32(data, ref pos);//保留数据
            comParam.FlowCtrlStatus = DeviceDataParse.ReadInt32(data, ref pos);
            comParam.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref pos);
            comParam.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref pos);
            comParam.WorkMode = DeviceDataParse.ReadInt32(data, ref pos);
            //Socket类型
            int workMode = DeviceDataParse.ReadInt32(data, ref pos);
            //TCP服务器/UDP模式通用监听端口
            int localPort = DeviceDataParse.ReadInt32(data, ref pos);
            //0是启用，1是禁止，颠倒，使用时需要颠倒回来
            int useSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref pos)));
            for (int j = 0; j < 6; j++)
            {
                int index = comIndex * 6 + j;
                //SOCKET数据
                obj.SocketList[index] = new SocketParameters();
                var socParam = obj.SocketList[index];
                socParam.ComIndex = comIndex;
                socParam.WorkMode = workMode;
                socParam.LocalPort = localPort;
                socParam.UseSocket = useSocket;
                int connStatus2 = DeviceDataParse.ReadInt32(data, ref pos);
                // Only the value 1 is shown as connected. Every other value is shown as not
                // connected.
                socParam.ConnectionStatus = connStatus2 == 1 ? MultiLanguageHelper.GetMultiLanguage("Common.Connected") : MultiLanguageHelper.GetMultiLanguage("Common.NotConnected");
                // The peer is reported as a 4-byte IPv4 address and converted to a dotted string,
                // rather than the text host name used in the configuration record.
                socParam.PeerName = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));
                socParam.PeerPort = DeviceDataParse.ReadInt32(data, ref pos);
            }
        }

        /// <summary>
        /// Each key is the numeric baud rate sent to the device, and the text is what the UI
        /// displays.
        /// </summary>
        private List<KeyValuePair<int, string>> GetBaudrateList()
        {
            return new List<KeyValuePair<int, string>>()
            {
               new KeyValuePair<int, string>(1200,"1200"),
               new KeyValuePair<int, string>(2400,"2400"),
               new KeyValuePair<int, string>(4800,"4800"),
               new KeyValuePair<int, string>(9600,"9600"),
               new KeyValuePair<int, string>(19200,"19200"),
               new KeyValuePair<int, string>(28800,"28800"),
               new KeyValuePair<int, string>(38400,"38400"),
               new KeyValuePair<int, string>(57600,"57600"),
               new KeyValuePair<int, string>(115200,"115200"),
            };
        }
        private List<KeyValuePair<int, string>> GetParityList()
        {
            return new List<KeyValuePair<int, string>>()
            {
               new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("Common.No")),
               new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.OddCheck")),
               new KeyValuePair<int, string>(2, MultiLanguageHelper.GetMultiLanguage("Common.EvenCheck")),
            };
        }

        /// <summary>
        /// The keys are device codes rather than counts: code 2 means 1.5 stop bits and code 3
        /// means 2.
        /// </summary>
        private List<KeyValuePair<int, string>> GetStopbitList()
        {
            return new List<KeyValuePair<int, string>>()
            {
               new KeyValuePair<int, string>(1, "1"),
               new KeyValuePair<int, string>(2, "1.5"),
               new KeyValuePair<int, string>(3, "2"),
            };
        }
        /// <summary>
        /// Only 8 data bits is offered.
        /// </summary>
        private List<KeyValuePair<int, string>> GetDatabitList()
        {
            return new List<KeyValuePair<int, string>>()
            {
               new KeyValuePair<int, string>(8, "8"),
            };
        }

        /// <summary>
        /// Socket工作类型
        /// </summary>
        private List<KeyValuePair<int, string>> GetSocketWorkTypeList()
        {
            // The keys 0 to 5 are the socket type codes stored in the shared socket type field of
            // the serial record.
            return new List<KeyValuePair<int, string>>()
            {
               new KeyValuePair<int, string>(0, "TCP Client"),
               new KeyValuePair<int, string>(1, "TCP Server"),
               new KeyValuePair<int, string>(2, "UDP_Appointed"),
               new KeyValuePair<int, string>(3, "UDP_Normal"),
               new KeyValuePair<int, string>(4, "UDP组播"),
               new KeyValuePair<int, string>(5, "HTTP客户端"),
            };
        }
        /// <summary>
        /// 透明转发方式
        /// </summary>
        private List<KeyValuePair<int, string>> GetComForwardingModeList()
        {
            // The keys 0 to 3 are the values stored in ComForwardingMode. The display texts come
            // from the language resources.
            return new List<KeyValuePair<int, string>>()
            {
               new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType1")),
               new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType5")),
               new KeyValuePair<int, string>(2, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType6")),
               new KeyValuePair<int, string>(3, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType7")),
            };
        }
    }
}
