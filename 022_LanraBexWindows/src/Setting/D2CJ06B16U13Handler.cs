/*
 * Reads, writes and polls the settings of a multi-port serial-to-network device addressed by MAC,
 * exchanging fixed-size binary blocks through the base handler's C2000 setting and status calls.
 * Block 0 carries the network settings and block i+1 carries the socket and serial settings of
 * port i. GetParam parses these blocks into the device object, and SetParam serializes the same
 * layouts back in the same order. GetStatusParam reads one status block holding the live addresses
 * followed by a record per port. Every parser and builder walks its buffer with a running offset,
 * so field order and widths in a reader and its writer must stay in step.
 */
using WelneTro.Utility.MultiLanguage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LanraBex.Entity;

namespace LanraBex.Windows.Setting
{
    public class D2CJ06B16U13Handler : MultipleSerialConnectHandler
    {
        /// <summary>
        /// Sets the model identifier and the setting data length on the base handler; the length is
        /// not referenced anywhere else in this class.
        /// </summary>
        public D2CJ06B16U13Handler()
        {
            this.ModelId = 4374;
            this.SettingDataLength = 1076;
        }

        /// <summary>
        /// 得到设置目标参数
        /// </summary>
        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            // The network block is 80 bytes: a 4-byte leading field, UseStaticIP, four addresses,
            // four keep-alive words and a 40-byte keep-alive payload (4+4+16+16+40).
            int size = 0x50;
            int paramIndex = 0;
            byte[] data;
            // 2 获取网络参数
            data = GetC2000SettingByIndex(obj.MAC, size, paramIndex, 2000, 0);
            // A missing or short reply fails the read before anything on obj has been changed.
            if (data == null || data.Length != size)
            {
                return false;
            }
            NetParamFromBytes(data, obj);
            System.Threading.Thread.Sleep(10);
            // Each port block is 188 bytes: the echoed block number (4), socket fields (80),
            // serial fields (28), a skipped gap (16), five mode and register words (20) and a
            // 40-byte register payload.
            size = 0xbc;
            // Port i is requested as block i+1, so ComList must already be sized to the port
            // count, and SocketList must be at least as long because ComParamFromBytes assigns
            // into both arrays.
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                int j = 0;
                for (; j < 3; j++)
                {
                    // A null or wrong-length reply fails at once with no retry; only a
                    // block-number mismatch is retried.
                    data = GetC2000SettingByIndex(obj.MAC, size, i + 1, 2000, 0);
                    if (data == null || data.Length != size)
                    {
                        return false;
                    }
                    int dataIndex = 0;
                    // The first word echoes the requested block number, so for port 0 a valid
                    // reply must start with 1.
                    int value = DeviceDataParse.ReadInt32(data, ref dataIndex);
                    // After three mismatches nothing is parsed for this port and the read fails.
                    if (value == i + 1)
                    {
                        ComParamFromBytes(data, obj, i);
                        break;
                    }
                    // Every mismatch, the third included, sleeps 200 ms, so a port that never
                    // matches costs 600 ms of sleeping plus three requests.
                    System.Threading.Thread.Sleep(200);
                }     
                // When a later port fails, the network settings and earlier ports already parsed
                // into obj stay as they are.
                if (j == 3)
                {
                    return false;
                }
            }
            
            // 3 获取串口参数
            obj.ParityList = GetParityList();
            obj.StopBitList = GetStopbitList();
            return true;
        }

        /// <summary>
        /// Parses the 80-byte network block into a new NetWorkParameters in slot 0, replacing
        /// whatever object was there.
        /// </summary>
        private void NetParamFromBytes(byte[] data, BaseDeviceObject obj)
        {
            // The leading word is skipped here; NetParamToBytes always writes 0 into it.
            int index = 4;//UseSetting
            obj.NetWorkList[0] = new NetWorkParameters();
            obj.NetWorkList[0].UseStaticIP = DeviceDataParse.ReadInt32(data, ref index);
            obj.NetWorkList[0].IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            obj.NetWorkList[0].IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            obj.NetWorkList[0].IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            obj.NetWorkList[0].IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            obj.NetWorkList[0].CanSetKeeplive = true;
            obj.NetWorkList[0].KeepliveSwitch = (UInt16)DeviceDataParse.ReadInt32(data, ref index);
            obj.NetWorkList[0].KeepPackType = (UInt16)DeviceDataParse.ReadInt32(data, ref index);
            // The keep-alive time is read with the true flag, matching the true that
            // NetParamToBytes passes when writing it, so change both sides together.
            obj.NetWorkList[0].KeepliveTime = DeviceDataParse.ReadUInt32(data, ref index, true);
            obj.NetWorkList[0].KeepPackLen = DeviceDataParse.ReadUInt32(data, ref index, true);
            // The payload length is clamped to the 40-byte area: a stored length of 12 reads 12
            // bytes, while a stored length of 200 reads only 40.
            int len = 40;
            if (obj.NetWorkList[0].KeepPackLen < len)
            {
                len = (int)obj.NetWorkList[0].KeepPackLen;
            }
            byte[] bdata = DeviceDataParse.ReadBytes(data, ref index, len);
            // Type 0 shows the payload as spaced hex, so bytes 0x01 0xAB become "01 AB"; any other
            // type decodes the bytes as ASCII.
            if (obj.NetWorkList[0].KeepPackType == 0)
            {
                obj.NetWorkList[0].KeeplivePack = BitConverter.ToString(bdata).Replace("-", " ");
            }
            else
            {
                obj.NetWorkList[0].KeeplivePack = Encoding.ASCII.GetString(bdata);
            }
        }

        /// <summary>
        /// Parses a 188-byte port block into new SocketParameters and ComParameters at comIndex,
        /// starting after the 4-byte block number.
        /// </summary>
        private void ComParamFromBytes(byte[] data, BaseDeviceObject obj, int comIndex)
        {
            int index = 0x4;
            obj.SocketList[comIndex] = new SocketParameters();
            SocketParameters spara = obj.SocketList[comIndex];
            spara.ComIndex = comIndex;
            spara.WorkMode = DeviceDataParse.ReadInt32(data, ref index);
            spara.LocalPort = DeviceDataParse.ReadInt32(data, ref index);
            spara.PeerName = DeviceDataParse.ReadString(data, ref index, 64);
            spara.PeerPort = DeviceDataParse.ReadInt32(data, ref index);
            // The device stores this flag inverted: a stored 0 gives UseSocket 1 and any nonzero
            // value gives 0, and ComParamToBytes inverts it back.
            spara.UseSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref index)));
            //ComParameters
            obj.ComList[comIndex] = new ComParameters();
            ComParameters cpara = obj.ComList[comIndex];
            cpara.ComIndex = comIndex;
            cpara.Baudrate = DeviceDataParse.ReadInt32(data, ref index);
            cpara.Databit = DeviceDataParse.ReadInt32(data, ref index);
            cpara.Parity = DeviceDataParse.ReadInt32(data, ref index);
            cpara.Stopbit = DeviceDataParse.ReadInt32(data, ref index);
            cpara.FlowCtrl = DeviceDataParse.ReadInt32(data, ref index);
            cpara.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref index, true);
            cpara.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref index, true);
            // ComParamToBytes fills these 16 bytes with four zero words, so the register fields
            // that follow sit at the same offsets in both directions.
            index += 16;//RS485Delay1 RS485Delay2 Reserved1 Reserved2
            cpara.WorkMode = DeviceDataParse.ReadInt32(data, ref index);
            cpara.ComForwardingMode = DeviceDataParse.ReadInt32(data, ref index);
            cpara.RegisterSwitch = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref index));
            cpara.RegisterType = DeviceDataParse.ReadInt32(data, ref index);
            cpara.RegisterLength = DeviceDataParse.ReadInt32(data, ref index);
            //协议报文值应该小于长度
            int read = 40;
            // All 40 bytes are consumed before the length is clamped, so RegisterLength only
            // limits how much is decoded: a length of 6 decodes the first 6 bytes, and a length of
            // 50 decodes all 40.
            byte[] bdata = DeviceDataParse.ReadBytes(data, ref index, read);
            if (cpara.RegisterLength < read)
            {
                read = cpara.RegisterLength;
            }
            // Type 0 renders the bytes as spaced hex and other types as ASCII, the same split used
            // for the keep-alive payload.
            if (cpara.RegisterType == 0)
            {
                cpara.RegisterData = BitConverter.ToString(bdata, 0, read).Replace("-", " ");
            }
            else
            {
                cpara.RegisterData = Encoding.ASCII.GetString(bdata, 0, read);
            }
        }

        /// <summary>
        /// 设置目标参数
        /// </summary>
        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            //网络参数
            byte[] setData = NetParamToBytes(obj);
            // Block 0 is written first; if it fails nothing else is sent, while a later port
            // failure leaves the earlier blocks already written on the device.
            if (!SetC2000SettingByIndex(obj.MAC, setData, 0, 2000, 0, false))
            {
                return false;
            }
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                setData = ComParamToBytes(obj, i);
                // The final argument is true only for the last port, so with three ports it runs
                // false, false, true; with an empty ComList no port write happens at all.
                if (!SetC2000SettingByIndex(obj.MAC, setData, i + 1, 2000, 0, i == obj.ComList.Length - 1))
                {
                    return false;
                }
            }      
             
            return true;
        }

        /// <summary>
        /// Builds the 80-byte network block in the layout NetParamFromBytes reads, taking every
        /// value from NetWorkList[0].
        /// </summary>
        private byte[] NetParamToBytes(BaseDeviceObject obj)
        {
            List<byte> bytes = new List<byte>();
            bytes.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.T_UINT4));//UseSetting
            bytes.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].UseStaticIP, FieldType.T_UINT4));
            bytes.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPAddr));
            bytes.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPNetMask));
            bytes.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPGateway));
            bytes.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPDnsServer));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveSwitch, FieldType.T_UINT4));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepPackType, FieldType.T_UINT4));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveTime, FieldType.T_UINT4, true));
            // The payload is copied into a zeroed 40-byte area, so an encoded 3-byte keep-alive
            // leaves bytes 3 to 39 as zero. The length word written is this clamped copy length,
            // not KeepPackLen.
            byte[] temp = new byte[40];
            byte[] keepalive = BaseDeviceObject.KeepliveToBytes(obj.NetWorkList[0].KeepPackType, obj.NetWorkList[0].KeeplivePack);
            int len = keepalive.Length;
            if (len > temp.Length)
            {
                len = temp.Length;
            }
            Array.Copy(keepalive, temp, len);
            bytes.AddRange(DeviceDataParse.ObjectToBytes(len, FieldType.T_UINT4, true));
            bytes.AddRange(temp);
            return bytes.ToArray();
        }

        /// <summary>
        /// Builds the 188-byte port block for comIndex. It begins with comIndex+1, the block number
        /// GetParam checks in replies, and it requires non-null SocketList and ComList entries at
        /// comIndex.
        /// </summary>
        private byte[] ComParamToBytes(BaseDeviceObject obj, int comIndex)
        {
            List<byte> bytes = new List<byte>();
            bytes.AddRange(DeviceDataParse.ObjectToBytes(comIndex + 1, FieldType.T_UINT4));
            SocketParameters spara = obj.SocketList[comIndex];
            bytes.AddRange(DeviceDataParse.ObjectToBytes(spara.WorkMode, FieldType.T_UINT4));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(spara.LocalPort, FieldType.T_UINT4));
            bytes.AddRange(DeviceDataParse.StringToBytes(spara.PeerName, 64));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(spara.PeerPort, FieldType.T_UINT4));
            // UseSocket is inverted back into its stored form, so a UseSocket of 1 is written as
            // 0.
            bytes.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(spara.UseSocket)), FieldType.T_UINT4));
            ComParameters cpara = obj.ComList[comIndex];
            bytes.AddRange(DeviceDataParse.ObjectToBytes(cpara.Baudrate, FieldType.T_UINT4));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(cpara.Databit, FieldType.T_UINT4));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(cpara.Parity, FieldType.T_UINT4));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(cpara.Stopbit, FieldType.T_UINT4));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(cpara.FlowCtrl, FieldType.T_UINT4));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(cpara.IntervalTimeout, FieldType.UInt, true));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(cpara.MaxFrameLength, FieldType.UInt, true));
            // These four zero words fill the 16-byte gap that ComParamFromBytes skips.
            bytes.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UInt));//RS485Delay1
            bytes.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UInt));//RS485Delay2
            bytes.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UInt));//Reserved1
            bytes.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UInt));//Reserved2
            bytes.AddRange(DeviceDataParse.ObjectToBytes(cpara.WorkMode, FieldType.T_UINT4));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(cpara.ComForwardingMode, FieldType.T_UINT4));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(cpara.RegisterSwitch), FieldType.T_UINT4));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(cpara.RegisterType, FieldType.T_UINT4));
            // The register payload is clamped to 40 bytes and zero-padded like the keep-alive
            // payload; the length word written just before it is what ComParamFromBytes later
            // reads as RegisterLength.
            byte[] temp = new byte[40];
            byte[] setreg = BaseDeviceObject.RegisterToBytes(cpara.RegisterType, cpara.RegisterData);
            int len = setreg.Length;
            if (len > temp.Length)
            {
                len = temp.Length;
            }
            Array.Copy(setreg, temp, len);
            bytes.AddRange(DeviceDataParse.ObjectToBytes(len, FieldType.T_UINT4));
            bytes.AddRange(temp);
            return bytes.ToArray();
        }

        private byte[] GetRequestData(int index)
        {
            byte[] obj = DeviceDataParse.ObjectToBytes(index, FieldType.T_UINT4);
            return obj;
        }

        /// <summary>
        /// 得到当前状态参数
        /// </summary>
        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            // SocketList is reallocated before the read, so a failed status read still leaves it
            // as an array of nulls.
            obj.SocketList = new SocketParameters[obj.ComList.Length];
            // The 1040-byte block holds 16 bytes of addresses followed by a 128-byte record per
            // port, which gives room for eight ports; with fewer ports, the tail of the block is
            // never read.
            int size = 1040;           
            byte[] data = GetC2000StatusData(obj.MAC, size, 2000, null, 0);
            if (data == null || data.Length != size)
            {
                return false;
            }

            int index = 0;
            //网口
            obj.NetWorkList[0] = new NetWorkParameters();
            obj.NetWorkList[0].IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            obj.NetWorkList[0].IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            obj.NetWorkList[0].IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            obj.NetWorkList[0].IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));

            //串口
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                SocketParameters spara = new SocketParameters();
                spara.ComIndex = i;
                obj.SocketList[i] = spara;
                spara.WorkMode = DeviceDataParse.ReadInt32(data, ref index);
                spara.LocalPort = DeviceDataParse.ReadInt32(data, ref index);
                spara.PeerName = DeviceDataParse.ReadString(data, ref index, 64);
                spara.PeerPort = DeviceDataParse.ReadInt32(data, ref index);
                 
                spara.UseSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref index)));
                // The connection word becomes localized text: 1 gives the Connected string, and
                // any other value gives NotConnected.
                int con = DeviceDataParse.ReadInt32(data, ref index);
                spara.ConnectionStatus = (con == 1) ? MultiLanguageHelper.GetMultiLanguage("Common.Connected") : MultiLanguageHelper.GetMultiLanguage("Common.NotConnected");
                // The configured peer name and port read just above are overwritten here by the
                // live peer address and port, so only the live values survive.
                spara.PeerName = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
                spara.PeerPort = DeviceDataParse.ReadInt32(data, ref index);

                ComParameters cpara = new ComParameters();
                cpara.ComIndex = i;
                obj.ComList[i] = cpara;
                cpara.Baudrate = DeviceDataParse.ReadInt32(data, ref index);
                cpara.Databit = DeviceDataParse.ReadInt32(data, ref index);
                cpara.Parity = DeviceDataParse.ReadInt32(data, ref index);
                cpara.Stopbit = DeviceDataParse.ReadInt32(data, ref index);
                cpara.FlowCtrl = DeviceDataParse.ReadInt32(data, ref index);
                // Unlike the setting block, the status record carries FlowCtrlStatus and has no
                // skipped gap or register fields.
                cpara.FlowCtrlStatus = DeviceDataParse.ReadInt32(data, ref index);

                cpara.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref index, true);
                cpara.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref index, true);
                cpara.WorkMode = DeviceDataParse.ReadInt32(data, ref index);
            
            }
            return true;
        }

        /// <summary>
        /// Parity codes 0, 1 and 2 map to localized labels for none, odd and even; the code, not
        /// the label, is what goes into Parity.
        /// </summary>
        private List<KeyValuePair<int, string>> GetParityList()
        {
            return new List<KeyValuePair<int, string>> {new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage(@"Common.No"))
                ,new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage(@"Common.OddCheck"))
                ,new KeyValuePair<int, string>(2, MultiLanguageHelper.GetMultiLanguage(@"Common.EvenCheck"))};
        }

        /// <summary>
        /// Stop-bit codes are 1, 2 and 3, shown as "1", "1.5" and "2", so code 2 means one and a
        /// half stop bits, not two.
        /// </summary>
        private List<KeyValuePair<int, string>> GetStopbitList()
        {
            return new List<KeyValuePair<int, string>> {new KeyValuePair<int, string>(1, "1")
                ,new KeyValuePair<int, string>(2, "1.5")
                ,new KeyValuePair<int, string>(3,"2")
                };
        }
    }
}
