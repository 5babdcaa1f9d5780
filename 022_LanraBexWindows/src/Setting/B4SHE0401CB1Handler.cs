/*
 * Converts one device model's settings between a flat byte block and the BaseDeviceObject's
 * network, socket and serial-port entries. GetParam fetches the block through inherited helpers
 * and decodes it in SettingFromBytes, where a running index walks the fields in a fixed order.
 * SettingToBytes rebuilds a block in that same order, and SetParam sends it back, so any change to
 * one layout must be mirrored in the other. The socket list is split evenly among the serial
 * ports, and each port owns a consecutive run of sockets. GetParam and GetStatusParam also fill
 * the object's drop-down lists with the codes this model accepts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Entity;
using LanraBex.DataTest;

namespace LanraBex.Windows.Setting
{
    /// <summary>
    /// Setting handler for the model with ModelId 4689; it relies on inherited helpers to fetch and
    /// send the raw setting block.
    /// </summary>
    public class B4SHE0401CB1Handler : BaseSettingHandler
    {
        public B4SHE0401CB1Handler()
            : base()
        {
            this.ModelId = 4689;
            this.SettingDataLength = 812;//这个长度没要求，可以大一点但是最好不要超过2000
            this.StatusDataLength = 528;//设置大一点比较安全，要是比实际的状态数据还短不一定会出错
        }

        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null)
                return false;

            // A null result stops here with false, before any field of obj has been changed.
            byte[] data = GetC2000SettingV2(obj.MAC, 2000);
            if (data == null)
                return false;

            SettingFromBytes(data, obj);

            // 设置下拉列表
            obj.BaudrateList = GetBaudrateList();
            obj.ParityList = GetParityList();
            obj.DataBitList = GetDatabitList();
            obj.StopBitList = GetStopbitList();
            obj.ComForwardingModeList = GetComForwardingModeList();

            return true;
        }

        /// <summary>
        /// Reads every field in sequence, and each Read call advances index past what it consumed.
        /// It assumes data is long enough for all ports, ComList is non-empty, and SocketList holds
        /// a whole number of sockets per port.
        /// </summary>
        private void SettingFromBytes(byte[] data, BaseDeviceObject obj)
        {
            int index = 0;

            //网络参数
            NetWorkParameters param = new NetWorkParameters();
            param.UseStaticIP = DeviceDataParse.ReadInt32(data, ref index);       //使用静态IP
            param.IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index));     //IP地址
            param.IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index));       //子网掩码
            param.IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index));       //网关IP
            param.IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index));         //DNS

            param.CanSetKeeplive = true;
            // These keep-alive fields and every per-port field below pass the extra true argument,
            // while the static-IP flag and the IP addresses above do not; SettingToBytes keeps the
            // same split, so a field moved between groups must change on both sides.
            param.KeepliveSwitch = (ushort)DeviceDataParse.ReadInt32(data, ref index, true);       //间断发包开关int
            param.KeepPackType = (ushort)DeviceDataParse.ReadInt32(data, ref index, true);       //间断发包方式int
            param.KeepliveTime = DeviceDataParse.ReadUInt32(data, ref index, true);      //间断发包时间ms
            param.KeepPackLen = DeviceDataParse.ReadUInt32(data, ref index, true);      //心跳包长度char[40]
            // The content field always takes 40 bytes, but only the first KeepPackLen of them are
            // shown. For example, with KeepPackLen 5 and bytes 01 02 03 04 05, hex mode gives "01
            // 02 03 04 05"; with KeepPackLen 40 or more, the whole field is used.
            int len = 40;
            byte[] bt = DeviceDataParse.ReadBytes(data, ref index, len);       //间断发包内容
            if (param.KeepPackLen < len)
                len = (int)param.KeepPackLen;
            // Type 0 shows the bytes as space-separated hex pairs; any other type decodes them as
            // ASCII and strips trailing NUL padding.
            if (param.KeepPackType == 0)        //16进制
                param.KeeplivePack = BitConverter.ToString(bt, 0, len).Replace("-", " ");
            else
                param.KeeplivePack = Encoding.ASCII.GetString(bt, 0, len).Trim('\0');

            // Only the first network entry is decoded from this block.
            obj.NetWorkList[0] = param;

            //socket参数
            int socketLen = obj.SocketList.Length / obj.ComList.Length;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                // The work mode and listening port are read once per port and then copied into
                // every socket of that port.
                int workmode = DeviceDataParse.ReadInt32(data, ref index, true);        //原来在串口模式下有
                int localport = DeviceDataParse.ReadInt32(data, ref index, true);       //监听端口int

                for (int j = 0; j < socketLen; j++)
                {
                    SocketParameters sparam = new SocketParameters();
                    sparam.ComIndex = i;                       //串口索引
                    sparam.WorkMode = workmode;     //工作模式
                    sparam.LocalPort = localport;  //监听端口
                    sparam.PeerName = DeviceDataParse.ReadString(data, ref index, 64); //对端域名
                    sparam.PeerPort = DeviceDataParse.ReadInt32(data, ref index, true);    //对端端口int
                    obj.SocketList[i * socketLen + j] = sparam;
                }

                // The stored flag is inverted: a raw value of 0 becomes UseSocket 1, and any
                // non-zero value becomes 0. The result is applied to all of the port's sockets.
                int usesoket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref index, true)));         // 启用

                for (int j = 0; j < socketLen; j++)
                {
                    obj.SocketList[i * socketLen + j].UseSocket = usesoket;
                }

                //串口参数
                ComParameters com = new ComParameters();
                com.ComIndex = i;                                       //串口索引
                com.Baudrate = DeviceDataParse.ReadInt32(data, ref index, true);                                // 波特率
                com.Databit = DeviceDataParse.ReadInt32(data, ref index, true);                                 // 数据位
                com.Parity = DeviceDataParse.ReadInt32(data, ref index, true);                          // 奇偶校验int
                com.Stopbit = DeviceDataParse.ReadInt32(data, ref index, true);                                 // 停止位
                com.FlowCtrl = DeviceDataParse.ReadInt32(data, ref index, true);                           // 流控
                com.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref index, true);                       // 帧间隔 ms
                com.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref index, true);                        // 帧长
                // These 16 bytes are skipped without being decoded; SettingToBytes writes zeros in
                // their place.
                index += 16;//char[16] 无线终端信息
                com.WorkMode = DeviceDataParse.ReadInt32(data, ref index, true);                                // 串口工作模式int
                com.ComForwardingMode = DeviceDataParse.ReadInt32(data, ref index, true);                   //串口转发模式
                com.RegisterSwitch = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref index, true));       // 注册包开关int
                com.RegisterType = DeviceDataParse.ReadInt32(data, ref index, true);                        // 注册包类型
                com.RegisterLength = DeviceDataParse.ReadInt32(data, ref index, true);                      // 注册包长度char[40]
                // The register content follows the same rule as the keep-alive content: 40 bytes
                // are consumed, but only RegisterLength of them are shown, as hex when
                // RegisterType is 0 and as ASCII otherwise.
                len = 40;
                bt = DeviceDataParse.ReadBytes(data, ref index, len);                                       // 注册包内容
                if (com.RegisterLength < len)
                    len = com.RegisterLength;
                if (com.RegisterType == 0)                      // 16进制
                    com.RegisterData = BitConverter.ToString(bt, 0, len).Replace("-", " ");
                else
                    com.RegisterData = Encoding.ASCII.GetString(bt, 0, len).Trim('\0');

                obj.ComList[i] = com;
            }
        }

        /// <summary>
        /// Serializes obj and returns whatever the inherited send helper reports.
        /// </summary>
        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null)
                return false;

            byte[] data = SettingToBytes(obj);
            return SetC2000SettingV2(obj.MAC, data, 2000, -1, true, 4);
        }

        /// <summary>
        /// Writes the fields in exactly the order SettingFromBytes reads them, so the device gets a
        /// block of the same shape it sent.
        /// </summary>
        private byte[] SettingToBytes(BaseDeviceObject obj)
        {
            List<byte> list = new List<byte>();

            // 网络参数
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].UseStaticIP));
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPAddr));
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPNetMask));
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPGateway));
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPDnsServer));
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveSwitch, FieldType.Int, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepPackType, FieldType.Int, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveTime, FieldType.Int, true));
            // Keep-alive content is padded or cut to a fixed 40 bytes. For example, 50 converted
            // bytes keep only the first 40, and 3 bytes are followed by 37 zeros.
            byte[] bt = new byte[40];
            byte[] keeplivebytes = BaseDeviceObject.KeepliveToBytes(obj.NetWorkList[0].KeepPackType, obj.NetWorkList[0].KeeplivePack);
            int bytelen = keeplivebytes.Length;
            if (bytelen > bt.Length)
                bytelen = bt.Length;
            Array.Copy(keeplivebytes, bt, bytelen);
            // The length written is the copied count, capped at 40, not the stored KeepPackLen. It
            // comes before the 40-byte field, as the reader expects.
            list.AddRange(DeviceDataParse.ObjectToBytes(bytelen, FieldType.Int, true));
            list.AddRange(bt);

            //Socket参数
            int socketLen = obj.SocketList.Length / obj.ComList.Length;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                // Only the first socket of each port supplies WorkMode and LocalPort, because the
                // reader copies one value into every socket of the port.
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socketLen].WorkMode, FieldType.Int, true));
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socketLen].LocalPort, FieldType.Int, true));

                for (int j = 0; j < socketLen; j++)
                {
                    list.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socketLen + j].PeerName, FieldType.String, false, 64));
                    list.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socketLen + j].PeerPort, FieldType.Int, true));
                }

                // Inverts UseSocket back to the device form: UseSocket 1 is written as 0, and 0 as
                // 1.
                list.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(obj.SocketList[i * socketLen].UseSocket)), FieldType.Int, true));

                //串口参数
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Baudrate, FieldType.Int, true));
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Databit, FieldType.Int, true));
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Parity, FieldType.Int, true));
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Stopbit, FieldType.Int, true));
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].FlowCtrl, FieldType.Int, true));
                // Frame interval and frame length are written with FieldType.UInt to match the
                // ReadUInt32 calls used when reading them.
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].IntervalTimeout, FieldType.UInt, true));
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].MaxFrameLength, FieldType.UInt, true));
                // Zero filler for the 16 bytes the reader skips.
                list.AddRange(new byte[16]);//无线终端信息
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].WorkMode, FieldType.Int, true));
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].ComForwardingMode, FieldType.Int, true));
                list.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(obj.ComList[i].RegisterSwitch), FieldType.Int, true));
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].RegisterType, FieldType.Int, true));
                // The register content uses the same 40-byte cap and copied-length rule as the
                // keep-alive content.
                bt = new byte[40];
                byte[] registerbytes = BaseDeviceObject.RegisterToBytes(obj.ComList[i].RegisterType, obj.ComList[i].RegisterData);
                bytelen = registerbytes.Length;
                if (bytelen > bt.Length)
                    bytelen = bt.Length;
                Array.Copy(registerbytes, bt, bytelen);
                list.AddRange(DeviceDataParse.ObjectToBytes(bytelen, FieldType.Int, true));
                list.AddRange(bt);
            }

            return list.ToArray();
        }

        /// <summary>
        /// The base result is returned unchanged. The drop-down lists are filled whenever obj is
        /// non-null, even if the base call returned false.
        /// </summary>
        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            bool ret = base.GetStatusParam(obj);

            if (obj != null)
            {
                // 设置下拉列表
                obj.BaudrateList = GetBaudrateList();
                obj.ParityList = GetParityList();
                obj.DataBitList = GetDatabitList();
                obj.StopBitList = GetStopbitList();
                obj.ComForwardingModeList = GetComForwardingModeList();
            }

            return ret;
        }

        /// <summary>
        /// Each key is the baud rate itself, matched against com.Baudrate; the label is the same
        /// number as text.
        /// </summary>
        private List<KeyValuePair<int, string>> GetBaudrateList()
        {
            return new List<KeyValuePair<int, string>>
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
        }

        /// <summary>
        /// Keys 0, 1 and 2 are the parity codes stored in com.Parity. The labels are looked up
        /// through MultiLanguageHelper, so they follow the current UI language.
        /// </summary>
        private List<KeyValuePair<int, string>> GetParityList()
        {
            return new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("Common.No")),
                new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.OddCheck")),
                new KeyValuePair<int, string>(2, MultiLanguageHelper.GetMultiLanguage("Common.EvenCheck"))
            };
        }

        /// <summary>
        /// Keys are codes, not stop-bit counts: code 2 displays "1.5" and code 3 displays "2", so
        /// com.Stopbit must hold the code.
        /// </summary>
        private List<KeyValuePair<int, string>> GetStopbitList()
        {
            return new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(1, "1"),
                new KeyValuePair<int, string>(2, "1.5"),
                new KeyValuePair<int, string>(3, "2")
            };
        }

        /// <summary>
        /// Only 8 data bits are offered for this model.
        /// </summary>
        private List<KeyValuePair<int, string>> GetDatabitList()
        {
            return new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(8, "8")
            };
        }

        /// <summary>
        /// Keys 0 to 2 are the values stored in com.ComForwardingMode. Their labels come from the
        /// resource keys ComWorkType1, ComWorkType5 and ComWorkType7, so the key numbers and
        /// resource numbers do not line up.
        /// </summary>
        private List<KeyValuePair<int, string>> GetComForwardingModeList()
        {
            return new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType1")),
                new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType5")),
                new KeyValuePair<int, string>(2, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType7"))
            };
        }
    }
}
