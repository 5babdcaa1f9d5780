/*
 * Reads, writes and polls the configuration of one device model through the BaseSettingHandler
 * transport. GetParam fetches the raw setting block and decodes it with SettingFromBytes into the
 * object's first network entry and its COM and socket arrays. Depending on a version comparison,
 * it also attaches fixed option lists for the serial settings. SetParam encodes the same objects
 * with SettingToBytes, which must write every field in exactly the order and width that
 * SettingFromBytes reads it. GetStatusParam decodes a separate fixed-length status block that has
 * its own layout. ComList, SocketList and NetWorkList must already be allocated, because every
 * method writes into them by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Entity;

namespace LanraBex.Windows.Setting
{
    /// <summary>
    /// B2SIE0101BB6_V10 型号设备的参数配置.
    /// </summary>
    public class B2SIE0101BB6Handler : BaseSettingHandler
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public B2SIE0101BB6Handler()
        {
            // StatusDataLength is the exact reply size that GetStatusParam requires before it
            // parses anything.
            ModelId = 4364;
            SettingDataLength = 600;
            StatusDataLength = 132;
        }

        /// <summary>
        /// 获取配置数据
        /// </summary>
        /// <param name="obj">需要获取配置数据的对象</param>
        /// <returns>获取结果</returns>
        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            // A null reply leaves obj untouched and reports failure.
            byte[] getSetting = GetC2000SettingV2(obj.MAC, 2000, null, -1);
            if (getSetting == null)
            {
                return false;
            }
            SettingFromBytes(getSetting, obj);
            // The fixed option lists are attached only when VersionCompare of "5.0" against the
            // device version returns true. Otherwise obj keeps whatever lists it already had.
            if(LanraBex.Windows.Common.DeviceSettingManager.Singleton.VersionCompare("5.0",obj.Version))
            {
                obj.BaudrateList=GetBaudrateList();
                obj.ParityList=GetParityList();
                obj.StopBitList=GetStopbitList();
                obj.DataBitList=GetDatabitList();
            }           
            return true;
        }
        /// <summary>
        /// 设置配置数据
        /// </summary>
        /// <param name="data">数据缓冲区</param>
        /// <param name="obj">待设置的对象</param>
        private void SettingFromBytes(byte[] data, BaseDeviceObject obj)
        {
            // offset advances inside each Read call, so the order of the reads is the data layout.
            // Moving or removing one read shifts every field after it.
            int offset = 0;
            NetWorkParameters netParam = new NetWorkParameters();
            netParam.UseStaticIP = DeviceDataParse.ReadInt32(data, ref offset);
            netParam.IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset));
            netParam.IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset));
            netParam.IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset));
            netParam.IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset));
            // This model always reports that the keepalive settings can be set.
            netParam.CanSetKeeplive = true;
            netParam.KeepliveSwitch = (ushort)DeviceDataParse.ReadInt32(data, ref offset);
            netParam.KeepPackType = (ushort)DeviceDataParse.ReadInt32(data, ref offset);
            netParam.KeepliveTime = DeviceDataParse.ReadUInt32(data, ref offset);
            netParam.KeepPackLen = (ushort)DeviceDataParse.ReadInt32(data, ref offset);
            // The keepalive payload sits in a fixed 40-byte slot. All 40 bytes are read to keep
            // offset aligned, but only the first KeepPackLen bytes, capped at 40, become text.
            int keepliveDataMaxLen = 40;
            byte[] keepliveData = DeviceDataParse.ReadBytes(data, ref offset, keepliveDataMaxLen);
            if (netParam.KeepPackLen < keepliveDataMaxLen)
            {
                keepliveDataMaxLen = (int)netParam.KeepPackLen;
            }
            // Type 0 renders the bytes as spaced hex and any other type decodes them as ASCII. For
            // example, with KeepPackLen 2 and a slot starting 01 AB 00, only "01 AB" is kept.
            if (netParam.KeepPackType == 0)
            {
                netParam.KeeplivePack = BitConverter.ToString(keepliveData, 0, keepliveDataMaxLen).Replace("-", " ");
            }
            else
            {
                netParam.KeeplivePack = Encoding.ASCII.GetString(keepliveData, 0, keepliveDataMaxLen);
            }
            // Only the first network entry is filled, so NetWorkList must already hold at least
            // one slot.
            obj.NetWorkList[0] = netParam;

            // Sockets are split evenly across ports: 4 sockets over 2 ports gives 2 per port, and
            // port 1 owns SocketList[2] and SocketList[3]. ComList must not be empty, or this
            // integer division throws.
            int socketPerCom = obj.SocketList.Length / obj.ComList.Length;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                ComParameters comParam = new ComParameters();
                comParam.ComIndex = i;
                comParam.Baudrate = DeviceDataParse.ReadInt32(data, ref offset);
                comParam.Databit = DeviceDataParse.ReadInt32(data, ref offset);
                comParam.Parity = DeviceDataParse.ReadInt32(data, ref offset);
                comParam.Stopbit = DeviceDataParse.ReadInt32(data, ref offset);
                comParam.FlowCtrl = DeviceDataParse.ReadInt32(data, ref offset);
                comParam.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref offset);
                comParam.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref offset);
                // Skips 16 bytes that this handler does not decode. SettingToBytes writes 16 zero
                // bytes at the same point.
                offset += 16;
                comParam.WorkMode = DeviceDataParse.ReadInt32(data, ref offset);
                // Work mode, local port and the enable flag appear once per port in the data, and
                // each value is copied into every socket of that port.
                int socketWorkMode = DeviceDataParse.ReadInt32(data, ref offset);
                int socketLocalPort = DeviceDataParse.ReadInt32(data, ref offset);
                //0表示没使能，1表示使能。这里界面操作逻辑与设备对象里面参数的逻辑是相反的，所以要取反。
                int socketUseSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref offset)));
                // Each socket has a 64-byte peer name slot followed by its peer port.
                for (int j = 0; j < socketPerCom; j++)
                {
                    SocketParameters socket = new SocketParameters();
                    socket.ComIndex = i;
                    socket.WorkMode = socketWorkMode;
                    socket.LocalPort = socketLocalPort;
                    socket.UseSocket = socketUseSocket;
                    socket.PeerName = DeviceDataParse.ReadString(data, ref offset, 64);
                    socket.PeerPort = DeviceDataParse.ReadInt32(data, ref offset);
                    obj.SocketList[i * socketPerCom + j] = socket;
                }
                comParam.ComForwardingMode = DeviceDataParse.ReadInt32(data, ref offset);
                comParam.RegisterSwitch = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref offset));
                comParam.RegisterType = DeviceDataParse.ReadInt32(data, ref offset);
                comParam.RegisterLength = DeviceDataParse.ReadInt32(data, ref offset);
                // Registration data uses the same fixed 40-byte slot and the same clamp rule as
                // the keepalive payload, with RegisterType 0 meaning spaced hex text.
                int registerDataMaxLen = 40;
                byte[] registerData = DeviceDataParse.ReadBytes(data, ref offset, registerDataMaxLen);
                if (comParam.RegisterLength < registerDataMaxLen)
                {
                    registerDataMaxLen = comParam.RegisterLength;
                }
                if (comParam.RegisterType == 0)
                {
                    comParam.RegisterData = BitConverter.ToString(registerData, 0, registerDataMaxLen).Replace("-", " ");
                }
                else
                {
                    comParam.RegisterData = Encoding.ASCII.GetString(registerData, 0, registerDataMaxLen);
                }
                obj.ComList[i] = comParam;
            }
        }
        /// <summary>
        /// 设置参数
        /// </summary>
        /// <param name="obj">配置对象</param>
        /// <returns>配置是否成功</returns>
        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            // obj must be in the shape GetParam produces, since the encoder indexes
            // NetWorkList[0], ComList and SocketList directly.
            byte[] setData = SettingToBytes(obj);
            return SetC2000SettingV2(obj.MAC, setData, 2000, -1, true, 4);
        }
        /// <summary>
        /// 将设置对象转化为byte[]类型
        /// </summary>
        /// <param name="obj">需要转换的对象</param>
        /// <returns>配置对象转换成byte[]类型的结果</returns>
        private byte[] SettingToBytes(BaseDeviceObject obj)
        {
            // Mirrors SettingFromBytes field for field. A field added on one side must be added at
            // the same point on the other.
            List<byte> buffer = new List<byte>();
            buffer.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].UseStaticIP, FieldType.Int32));
            buffer.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPAddr));
            buffer.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPNetMask));
            buffer.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPGateway));
            buffer.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPDnsServer));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveSwitch, FieldType.Int32));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepPackType, FieldType.Int32));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveTime, FieldType.Int32));
            byte[] keepliveData = new byte[40];
            // KeepliveToBytes converts the text according to KeepPackType, and the result is cut
            // to 40 bytes and zero-padded into the slot. The length written is this real byte
            // count, not the stored KeepPackLen, so a 3-byte payload sends length 3 followed by
            // the 3 bytes and 37 zeros.
            byte[] tmpKeepliveData = BaseDeviceObject.KeepliveToBytes((int)obj.NetWorkList[0].KeepPackType, obj.NetWorkList[0].KeeplivePack);
            int keepliveLength = tmpKeepliveData.Length;
            if (keepliveLength > keepliveData.Length)
            {
                keepliveLength = keepliveData.Length;
            }
            Array.Copy(tmpKeepliveData, keepliveData, keepliveLength);
            buffer.AddRange(DeviceDataParse.ObjectToBytes(keepliveLength, FieldType.Int32));
            buffer.AddRange(keepliveData);

            int socketPerCom = obj.SocketList.Length / obj.ComList.Length;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                buffer.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Baudrate, FieldType.Int32));
                buffer.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Databit, FieldType.Int32));
                buffer.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Parity, FieldType.Int32));
                buffer.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Stopbit, FieldType.Int32));
                buffer.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].FlowCtrl, FieldType.Int32));
                buffer.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].IntervalTimeout, FieldType.UInt32));
                buffer.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].MaxFrameLength, FieldType.UInt32));
                // Zero fill for the 16 bytes that SettingFromBytes skips.
                buffer.AddRange(new byte[16]);
                buffer.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].WorkMode, FieldType.Int32));
                // Only the first socket of each port supplies the per-port work mode, local port
                // and enable flag, so differing values on later sockets of that port are not sent.
                buffer.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socketPerCom].WorkMode, FieldType.Int32));
                buffer.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socketPerCom].LocalPort, FieldType.Int32));
                //0表示没使能，1表示使能。这里界面操作逻辑与设备对象里面参数的逻辑是相反的，所以要取反。
                buffer.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(obj.SocketList[i * socketPerCom].UseSocket)), FieldType.Int32));
                // Every socket still contributes its own 64-byte peer name and peer port, in index
                // order.
                for (int j = 0; j < socketPerCom; j++)
                {
                    buffer.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socketPerCom + j].PeerName, FieldType.String, false, 64));
                    buffer.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socketPerCom + j].PeerPort, FieldType.Int32));
                }
                buffer.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(obj.ComList[i].ComForwardingMode), FieldType.Int32));
                buffer.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(obj.ComList[i].RegisterSwitch), FieldType.Int32));
                buffer.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].RegisterType, FieldType.Int32));
                byte[] registerData = new byte[40];
                // Same truncate-and-pad handling as the keepalive slot, with the real byte count
                // written as the register length.
                byte[] tmpRegisterData = BaseDeviceObject.RegisterToBytes(obj.ComList[i].RegisterType, obj.ComList[i].RegisterData);
                int registerLength = tmpRegisterData.Length;
                if (registerLength > registerData.Length)
                {
                    registerLength = registerData.Length;
                }
                Array.Copy(tmpRegisterData, registerData, registerLength);
                buffer.AddRange(DeviceDataParse.ObjectToBytes(registerLength, FieldType.Int32));
                buffer.AddRange(registerData);
            }
            return buffer.ToArray();
        }
        /// <summary>
        /// 获取状态栏数据
        /// </summary>
        /// <param name="obj">需要获取通讯参数的对象</param>
        /// <returns>获取状态栏参数结果</returns>
        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            try
            {
                // A reply of any size other than StatusDataLength is rejected before parsing
                // starts.
                byte[] getData = GetC2000StatusData(obj.MAC, this.StatusDataLength, 1000, null, -1);
                if (getData == null || getData.Length != this.StatusDataLength)
                {
                    return false;
                }
                int offset = 0;
                // The status layout differs from the setting layout. It has no static-IP flag and
                // no keepalive block, it adds a FlowCtrlStatus field, it has no 16-byte gap and no
                // local port, and it carries a connection state for each socket.
                NetWorkParameters netParam = new NetWorkParameters();
                netParam.IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(getData, ref offset));
                netParam.IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(getData, ref offset));
                netParam.IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(getData, ref offset));
                netParam.IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(getData, ref offset));
                obj.NetWorkList[0] = netParam;

                int socketPerCom = obj.SocketList.Length / obj.ComList.Length;
                for (int i = 0; i < obj.ComList.Length; i++)
                {
                    ComParameters comParam = new ComParameters();
                    comParam.ComIndex = i;
                    obj.ComList[i] = comParam;
                    comParam.Baudrate = DeviceDataParse.ReadInt32(getData, ref offset);
                    comParam.Databit = DeviceDataParse.ReadInt32(getData, ref offset);
                    comParam.Parity = DeviceDataParse.ReadInt32(getData, ref offset);
                    comParam.Stopbit = DeviceDataParse.ReadInt32(getData, ref offset);
                    comParam.FlowCtrl = DeviceDataParse.ReadInt32(getData, ref offset);
                    comParam.FlowCtrlStatus = DeviceDataParse.ReadInt32(getData, ref offset);
                    comParam.IntervalTimeout = DeviceDataParse.ReadUInt32(getData, ref offset);
                    comParam.MaxFrameLength = DeviceDataParse.ReadUInt32(getData, ref offset);
                    comParam.WorkMode = DeviceDataParse.ReadInt32(getData, ref offset);
                    int socketWorkMode = DeviceDataParse.ReadInt32(getData, ref offset);
                    //0表示没使能，1表示使能。这里界面操作逻辑与设备对象里面参数的逻辑是相反的，所以要取反。
                    int socketUseSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(getData, ref offset)));
                    for (int j = 0; j < socketPerCom; j++)
                    {
                        SocketParameters socket = new SocketParameters();
                        socket.ComIndex = i;
                        obj.SocketList[i * socketPerCom + j] = socket;
                        socket.WorkMode = socketWorkMode;
                        // The status data carries no local port, so it is set to 0.
                        socket.LocalPort = 0;
                        socket.UseSocket = socketUseSocket;
                        int tmpState = DeviceDataParse.ReadInt32(getData, ref offset);
                        // Only state 1 counts as connected. Any other value shows the localized
                        // not-connected text.
                        socket.ConnectionStatus = tmpState == 1 ? MultiLanguageHelper.GetMultiLanguage("Common.Connected") : MultiLanguageHelper.GetMultiLanguage("Common.NotConnected");
                        // Here the peer name is an IPv4 value converted to text, not the 64-byte
                        // string used in the setting block.
                        socket.PeerName = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(getData, ref offset));
                        socket.PeerPort = DeviceDataParse.ReadInt32(getData, ref offset);
                    }
                }
            }
            catch (Exception)
            {
            }
            return true;
        }
        /// <summary>
        /// 获取波特率
        /// </summary>
        private List<KeyValuePair<int, string>> GetBaudrateList()
        {
            // Offered baud rates, keyed by the value stored in Baudrate.
            return new List<KeyValuePair<int, string>> {
                new KeyValuePair<int,string>(2400,"2400"),new KeyValuePair<int,string>(4800,"4800"),new KeyValuePair<int,string>(9600,"9600"),
           new KeyValuePair<int,string>(19200,"19200"),new KeyValuePair<int,string>(28800,"28800"),new KeyValuePair<int,string>(38400,"38400"),
           new KeyValuePair<int,string>(57600,"57600"),new KeyValuePair<int,string>(115200,"115200")}; ;
        }
        /// <summary>
        /// 获取校验位集合
        /// </summary>
        private List<KeyValuePair<int, string>> GetParityList()
        {
            // Keys 0, 1 and 2 are the Parity values for none, odd and even.
            return new List<KeyValuePair<int, string>> { 
            new KeyValuePair<int,string>(0,MultiLanguageHelper.GetMultiLanguage("Common.No")),
            new KeyValuePair<int,string>(1,MultiLanguageHelper.GetMultiLanguage("Common.OddCheck")),
            new KeyValuePair<int,string>(2,MultiLanguageHelper.GetMultiLanguage("Common.EvenCheck"))}; ;
        }
        /// <summary>
        /// 获取停止位集合
        /// </summary>
        private List<KeyValuePair<int, string>> GetStopbitList()
        {
            // The keys are codes, not counts: key 2 means 1.5 stop bits and key 3 means 2.
            return new List<KeyValuePair<int, string>> { 
            new KeyValuePair<int,string>(1,"1"),
            new KeyValuePair<int,string>(2,"1.5"),
            new KeyValuePair<int,string>(3,"2")}; ;
        }
        /// <summary>
        /// 获取数据位集合
        /// </summary>
        private List<KeyValuePair<int, string>> GetDatabitList()
        {
            // Eight data bits is the only choice offered.
            return new List<KeyValuePair<int, string>> { 
            new KeyValuePair<int,string>(8,"8")}; 
        }
    }
}
