/*
 * Reads and writes the whole configuration block of this device model through the base class's
 * RW_ALL_PARAM command. The block is a fixed binary layout that maps to and from the network,
 * socket and serial-port parameter objects held on a BaseDeviceObject. GetParam fetches the raw
 * reply and hands it to SettingFromBytes, which walks it with one advancing index. SetParam builds
 * the same layout with SettingToBytes and sends it. The reader and the writer must stay in step
 * field by field: a field added, resized or reordered in one must be changed the same way in the
 * other.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using LanraBex.Entity;
using System.Linq;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows.Setting
{
    /// <summary>
    /// 处理 A1TMM1111-HF6 设备参数
    /// </summary>
    public class A1TMM1111HF6Handler : BaseSettingHandler
    {
        public A1TMM1111HF6Handler()
        {
            this.ModelId = (uint)ModelTypeEnum.A1TMM1111HF6;
            this.SettingDataLength = 560;
            this.StatusDataLength = 360;
        }

        /// <summary>
        /// Returns false and leaves obj untouched when obj is null or no reply comes back.
        /// Otherwise it fills obj from the reply and attaches the option lists the settings UI
        /// offers for each serial port.
        /// </summary>
        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null) { return false; }
            byte[] res = GetC2000SettingV2(obj.MAC, (ushort)C2000SendCmd.RW_ALL_PARAM, null, 1);
            if (res == null) { return false; }
            SettingFromBytes(res, obj);
            obj.BaudrateList = GetBaudrateList();
            obj.DataBitList = GetDatabitList();
            obj.ParityList = GetParityList();
            obj.StopBitList = GetStopbitList();
            return true;
        }
        /// <summary>
        /// Each key is the numeric baud rate and each value is the text shown for it.
        /// </summary>
        List<KeyValuePair<int, string>> GetBaudrateList()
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
        /// <summary>
        /// Keys are the integer values of ComParityEnum. Labels come from the multi-language
        /// resources, so the text follows the language that is active when the list is built.
        /// </summary>
        List<KeyValuePair<int, string>> GetParityList()
        {
            return new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>((int)ComParityEnum.None, MultiLanguageHelper.GetMultiLanguage("Common.No")),
                new KeyValuePair<int, string>((int)ComParityEnum.Odd,MultiLanguageHelper.GetMultiLanguage("Common.OddCheck")),
                new KeyValuePair<int, string>((int)ComParityEnum.Even, MultiLanguageHelper.GetMultiLanguage("Common.EvenCheck")),
            };
        }
        /// <summary>
        /// Keys are ComStopBitEnum values, so the 1.5 stop-bit option is keyed by its enum value
        /// rather than by a number.
        /// </summary>
        List<KeyValuePair<int, string>> GetStopbitList()
        {
            return new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>((int)ComStopBitEnum.N1,"1"),
                new KeyValuePair<int, string>((int)ComStopBitEnum.N1_5,"1.5"),
                new KeyValuePair<int, string>((int)ComStopBitEnum.N2,"2"),
            };
        }
        List<KeyValuePair<int, string>> GetDatabitList()
        {
            return new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>(6,"6"),
                new KeyValuePair<int, string>(7,"7"),
                new KeyValuePair<int, string>(8,"8"),
            };
        }
        /// <summary>
        /// Every Read call advances index past the field it consumes. The order below is therefore
        /// the wire layout, and it must match SettingToBytes exactly.
        /// </summary>
        void SettingFromBytes(byte[] data, BaseDeviceObject obj)
        {
            // Starts at 4 to skip the slot that SettingToBytes fills with VerifyPassword as its
            // first field.
            int index = 4;
            NetWorkParameters n = new NetWorkParameters();
            n.IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index));
            n.LocalPort = DeviceDataParse.ReadInt32(data, ref index);
            n.IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index));
            n.IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index));
            // The device stores the opposite flag. A nonzero stored value gives UseStaticIP 0, and
            // zero gives 1. SettingToBytes inverts it back the same way.
            n.UseStaticIP = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref index)));
            n.ServerIP = DeviceDataParse.ReadString(data, ref index, 64);
            n.ServerPort = DeviceDataParse.ReadInt32(data, ref index);
            n.IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index));
            n.WorkMode = DeviceDataParse.ReadUInt32(data, ref index);
            n.AutoUpload = DeviceDataParse.ReadInt16(data, ref index) == 1;
            n.DeviceID = (uint)DeviceDataParse.ReadUInt16(data, ref index);
            // No separate Modbus fields are read: the Modbus ID reuses DeviceID and the Modbus
            // port reuses LocalPort.
            n.ModbusID = (int)n.DeviceID;
            n.ModbusPort = n.LocalPort;
            n.CanSetIOParam = true;
            obj.Name = DeviceDataParse.ReadString(data, ref index, 20);
            obj.NetWorkList[0] = n;
            // Number of sockets per serial port, by integer division. For example, 4 sockets and 2
            // ports give count 2, so port 1, socket 0 lands at index 2. An empty ComList throws
            // DivideByZeroException here.
            int count = obj.SocketList.Length / obj.ComList.Length;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                // Work mode and local port appear once per port on the wire. They are copied into
                // every socket belonging to that port.
                int work = DeviceDataParse.ReadInt32(data, ref index);
                int localport = DeviceDataParse.ReadInt32(data, ref index);
                for (int j = 0; j < count; j++)
                {
                    SocketParameters s = new SocketParameters();
                    s.ComIndex = i;
                    s.WorkMode = work;
                    s.LocalPort = localport;
                    s.PeerName = DeviceDataParse.ReadString(data, ref index, 64);
                    s.PeerPort = DeviceDataParse.ReadInt32(data, ref index);
                    obj.SocketList[i * count + j] = s;
                }
                // One inverted enable flag per port, read after that port's peer entries and
                // applied to all of its sockets.
                int use = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref index)));
                for (int j = 0; j < count; j++)
                {
                    obj.SocketList[i * count + j].UseSocket = use;
                }
                ComParameters c = new ComParameters();
                c.ComIndex = i;
                c.Baudrate = DeviceDataParse.ReadInt32(data, ref index);
                c.Databit = DeviceDataParse.ReadInt32(data, ref index);
                c.Parity = DeviceDataParse.ReadInt32(data, ref index);
                c.Stopbit = DeviceDataParse.ReadInt32(data, ref index);
                c.FlowCtrl = DeviceDataParse.ReadInt32(data, ref index);
                c.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref index);
                c.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref index);
                // Skips a 16-byte gap that SettingToBytes fills with zeros.
                index += 16;
                c.WorkMode = DeviceDataParse.ReadInt16(data, ref index);
                c.ComForwardingMode = DeviceDataParse.ReadInt16(data, ref index);
                obj.ComList[i] = c;
            }
            // These wireless fields follow the last port's block, so their offset depends on how
            // many ports and sockets the object has.
            n.NetWorkType = DeviceDataParse.ReadInt32(data, ref index);
            n.APChannel = DeviceDataParse.ReadInt32(data, ref index);
            n.APSSID = DeviceDataParse.ReadString(data, ref index, 32);
            n.APPwd = DeviceDataParse.ReadString(data, ref index, 64);
            n.STASSID = DeviceDataParse.ReadString(data, ref index, 32);
            n.STAPwd = DeviceDataParse.ReadString(data, ref index, 64);
            n.CanSetRegisterType = true;
            n.CanSetRegisterSwitch = true;
            n.RegisterSwitch = DeviceDataParse.ReadInt32(data, ref index);
            n.RegisterType = DeviceDataParse.ReadInt32(data, ref index);
            n.RegisterLength = DeviceDataParse.ReadInt32(data, ref index);
            // The register payload always occupies 40 bytes on the wire. RegisterLength says how
            // many of them are meaningful and is capped at 40.
            int readlen = 40;
            if (n.RegisterLength < readlen)
            {
                readlen = n.RegisterLength;
            }
            byte[] temp = DeviceDataParse.ReadBytes(data, ref index, readlen);
            // Type 0 renders the bytes as space-separated hex, so bytes 0x01 and 0xAB become "01
            // AB". Any other type decodes the bytes as ASCII text.
            if (n.RegisterType == 0)
            {
                n.RegisterData = BitConverter.ToString(temp).Replace("-", " ");
            }
            else
            {
                n.RegisterData = System.Text.Encoding.ASCII.GetString(temp);
            }
            // Skips the unused tail of the 40-byte area so index reaches the keep-alive fields.
            // For example, RegisterLength 6 reads 6 bytes and skips 34.
            index += 40 - readlen;
            n.CanSetKeeplive = true;
            n.KeepliveSwitch = (ushort)DeviceDataParse.ReadInt32(data, ref index);
            n.KeepPackType = (ushort)DeviceDataParse.ReadInt32(data, ref index);
            n.KeepliveTime = DeviceDataParse.ReadUInt32(data, ref index);
            n.KeepPackLen = DeviceDataParse.ReadUInt32(data, ref index);
            // The keep-alive packet uses the same capped 40-byte scheme. It is the last field
            // read, so no skip follows.
            readlen = 40;
            if (n.KeepPackLen < readlen)
            {
                readlen = (int)n.KeepPackLen;
            }
            temp = DeviceDataParse.ReadBytes(data, ref index, readlen);
            if (n.KeepPackType == 0)
            {
                n.KeeplivePack = BitConverter.ToString(temp).Replace("-", " ");
            }
            else
            {
                n.KeeplivePack = System.Text.Encoding.ASCII.GetString(temp);
            }
        }

        /// <summary>
        /// Returns false for a null obj; otherwise returns the outcome reported by the base send
        /// routine.
        /// </summary>
        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null) { return false; }
            byte[] data = SettingToBytes(obj);
            return SetC2000SettingV2(obj.MAC, data, (ushort)C2000SendCmd.RW_ALL_PARAM, 1, true, 4);
        }
        /// <summary>
        /// Builds the block in the same order SettingFromBytes reads it, starting with the password
        /// slot that the reader skips.
        /// </summary>
        byte[] SettingToBytes(BaseDeviceObject obj)
        {
            List<byte> data = new List<byte>();
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.VerifyPassword, FieldType.UInt));
            data.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPAddr));
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].LocalPort, FieldType.UInt));
            data.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPNetMask));
            data.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPGateway));
            data.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(obj.NetWorkList[0].UseStaticIP)), FieldType.Int));
            data.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].ServerIP, 64));
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].ServerPort, FieldType.Int));
            data.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPDnsServer));
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].WorkMode, FieldType.UInt));
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].AutoUpload ? 1 : 0, FieldType.Short));
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].DeviceID, FieldType.Short));
            data.AddRange(DeviceDataParse.StringToBytes(obj.Name, 20));
            int count = obj.SocketList.Length / obj.ComList.Length;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                // Per-port work mode and local port are taken from the first socket of each port,
                // at index i * count. The same fields on that port's other sockets are not
                // written.
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * count].WorkMode, FieldType.Int));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * count].LocalPort, FieldType.Int));
                for (int j = 0; j < count; j++)
                {
                    // Each peer name is written into a 64-byte field, matching the 64-byte read in
                    // SettingFromBytes.
                    data.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * count + j].PeerName, FieldType.String, false, 64));
                    data.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * count + j].PeerPort, FieldType.Int));
                }
                // The enable flag also comes from the port's first socket and is inverted back to
                // the device's form.
                data.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(obj.SocketList[i * count].UseSocket)), FieldType.Int));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Baudrate, FieldType.Int));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Databit, FieldType.Int));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Parity, FieldType.Int));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Stopbit, FieldType.Int));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].FlowCtrl, FieldType.Int));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].IntervalTimeout, FieldType.UInt));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].MaxFrameLength, FieldType.UInt));
                // Zero bytes fill the 16-byte gap that the reader skips.
                data.AddRange(new byte[16]);
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].WorkMode, FieldType.Short));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].ComForwardingMode, FieldType.Short));
            }
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].NetWorkType, FieldType.Int));
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].APChannel, FieldType.Int));
            data.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].APSSID, 32));
            data.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].APPwd, 64));
            data.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].STASSID, 32));
            data.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].STAPwd, 64));
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].RegisterSwitch, FieldType.UInt));
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].RegisterType, FieldType.UInt));
            // The register payload is encoded by RegisterToBytes according to its type, then
            // copied into a zero-filled 40-byte buffer. The length written is the number of bytes
            // actually copied, so a 50-byte payload is cut to 40 and its length is sent as 40.
            byte[] temp = new byte[40];
            byte[] datat = BaseDeviceObject.RegisterToBytes(obj.NetWorkList[0].RegisterType, obj.NetWorkList[0].RegisterData);
            int length = datat.Length;
            if (length > temp.Length)
            {
                length = temp.Length;
            }
            Array.Copy(datat, temp, length);
            data.AddRange(DeviceDataParse.ObjectToBytes(length, FieldType.UInt));
            data.AddRange(temp);
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveSwitch, FieldType.UInt));
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepPackType, FieldType.UInt));
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveTime, FieldType.UInt));
            // Keep-alive packet, encoded according to KeepPackType and truncated to 40 bytes in
            // the same way.
            temp = new byte[40];
            datat = BaseDeviceObject.KeepliveToBytes((int)obj.NetWorkList[0].KeepPackType, obj.NetWorkList[0].KeeplivePack);
            length = datat.Length;
            if (length > temp.Length)
            {
                length = temp.Length;
            }
            Array.Copy(datat, temp, length);
            data.AddRange(DeviceDataParse.ObjectToBytes(length, FieldType.Int));
            data.AddRange(temp);
            return data.ToArray();
        }
        /// <summary>
        /// Status is read with the base class's V2 routine; this model adds no parsing of its own.
        /// </summary>
        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            return GetStatusParamV2(obj);
        }
    }
}
