/*
 * Reads and writes the configuration block of one device model and fetches its runtime status,
 * converting between a fixed binary layout and the device object's network, socket and serial-port
 * parameter objects. GetParam fetches raw bytes through the base class, SettingFromBytes walks
 * them with one running offset, and the serial option lists are then attached for display.
 * SetParam goes the other way: SettingToBytes emits the same fields in the same order and the base
 * class sends them. Reader and writer must stay in step field for field, so any change to one
 * layout needs the mirrored change in the other.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using LanraBex.Entity;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows.Setting
{
    /// <summary>
    /// WXADR-IO-10数字量采集模块配置处理
    /// </summary>
    public class WXADRIO10Handler : BaseSettingHandler
    {
        /// <summary>
        /// Fixed values the base class uses for this model; they are not derived here, so keep them
        /// in step with the layout parsed below.
        /// </summary>
        public WXADRIO10Handler()
        {
            ModelId = 660;
            SettingDataLength = 560;
            StatusDataLength = 360;
        }

        #region 参数设置
        /// <summary>
        /// 获取信息
        /// </summary>
        /// <param name="obj">设备对象</param>
        /// <returns>操作结果</returns>
        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            byte[] data = this.GetC2000SettingV2(obj.MAC, 2000, null, 1);//读参数
            // A null result means the read did not succeed; the object is then left unchanged and
            // false is returned.
            if (data == null)
            {
                return false;
            }
            this.SettingFromBytes(data, obj);
            // The option lists are attached only after a successful parse, so a failed read leaves
            // any earlier lists in place.
            obj.BaudrateList = GetBaudrateList();
            obj.DataBitList = GetDatabitList();
            obj.ParityList = GetParityList();
            obj.StopBitList = GetStopbitList();
            return true;
        }

        /// <summary>
        /// 解析数据
        /// </summary>
        /// <param name="data">待解析数据</param>
        /// <param name="obj">设备对象</param>
        private void SettingFromBytes(byte[] data, BaseDeviceObject obj)
        {
            // Parsing starts after the first four bytes; in the write layout that position holds
            // the VerifyPassword dword, so it is not read back.
            int offset = 4;
            NetWorkParameters network = new NetWorkParameters();
            network.IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset, false));
            network.LocalPort = DeviceDataParse.ReadInt32(data, ref offset, false);
            network.IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset, false));
            network.IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset, false));
            // The device stores the inverse of UseStaticIP: a stored 0 gives UseStaticIP 1, and
            // any nonzero value such as 5 gives 0. SettingToBytes applies the same inversion when
            // writing.
            network.UseStaticIP = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref offset, false)));
            // Strings sit in fixed-width fields, here 64 bytes, so the offset advances by the full
            // width whatever the text length.
            network.ServerIP = DeviceDataParse.ReadString(data, ref offset, 64);
            network.ServerPort = DeviceDataParse.ReadInt32(data, ref offset, false);
            network.IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset, false));
            network.WorkMode = DeviceDataParse.ReadUInt32(data, ref offset, false);
            // AutoUpload is true only when the stored short is exactly 1; the writer stores 1 or
            // 0.
            network.AutoUpload = DeviceDataParse.ReadInt16(data, ref offset, false) == 1;
            // DeviceID is read as 16 bits and then reused as the Modbus ID, and the Modbus port
            // mirrors the local port. Neither Modbus value is written back; both are rebuilt from
            // these fields on each read.
            network.DeviceID = (uint)DeviceDataParse.ReadUInt16(data, ref offset, false);
            network.ModbusID = (int)network.DeviceID;
            network.ModbusPort = network.LocalPort;
            network.CanSetIOParam = true;
            obj.Name = DeviceDataParse.ReadString(data, ref offset, 20);
            obj.NetWorkList[0] = network;
            // Sockets are split evenly across serial ports by integer division, e.g. 4 sockets and
            // 2 ports give 2 per port; an empty ComList would throw DivideByZeroException.
            int socket_com = obj.SocketList.Length / obj.ComList.Length;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                // Work mode and local port are stored once per port and copied into every socket
                // belonging to that port.
                int workmode = DeviceDataParse.ReadInt32(data, ref offset, false);
                int localport = DeviceDataParse.ReadInt32(data, ref offset, false);
                for (int j = 0; j < socket_com; j++)
                {
                    SocketParameters socket = new SocketParameters();
                    socket.ComIndex = i;
                    socket.WorkMode = workmode;
                    socket.LocalPort = localport;
                    socket.PeerName = DeviceDataParse.ReadString(data, ref offset, 64);
                    socket.PeerPort = DeviceDataParse.ReadInt32(data, ref offset, false);
                    // Sockets are kept in one flat array indexed port by port: with 2 per port,
                    // port 1 socket 0 lands at index 2.
                    obj.SocketList[i * socket_com + j] = socket;
                }
                // One inverted enable flag per port, decoded like UseStaticIP, is applied to all
                // of that port's sockets after they are created.
                int socket_use = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref offset, false)));
                for (int j = 0; j < socket_com; j++)
                {
                    obj.SocketList[i * socket_com + j].UseSocket = socket_use;
                }
                ComParameters com = new ComParameters();
                com.ComIndex = i;
                com.Baudrate = DeviceDataParse.ReadInt32(data, ref offset, false);
                com.Databit = DeviceDataParse.ReadInt32(data, ref offset, false);
                com.Parity = DeviceDataParse.ReadInt32(data, ref offset, false);
                com.Stopbit = DeviceDataParse.ReadInt32(data, ref offset, false);
                com.FlowCtrl = DeviceDataParse.ReadInt32(data, ref offset, false);
                com.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref offset, false);
                com.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref offset, false);
                // 16 bytes are not parsed here; skipping them keeps the following fields aligned,
                // and the writer fills the same gap with zeros.
                offset += 16;
                com.WorkMode = DeviceDataParse.ReadInt16(data, ref offset, false);
                com.ComForwardingMode = DeviceDataParse.ReadInt16(data, ref offset, false);
                obj.ComList[i] = com;
            }
            // These network fields follow all per-port blocks, so their position depends on the
            // port and socket counts.
            network.NetWorkType = DeviceDataParse.ReadInt32(data, ref offset, false);
            network.APChannel = DeviceDataParse.ReadInt32(data, ref offset, false);
            network.APSSID = DeviceDataParse.ReadString(data, ref offset, 32);
            network.APPwd = DeviceDataParse.ReadString(data, ref offset, 64);
            network.STASSID = DeviceDataParse.ReadString(data, ref offset, 32);
            network.STAPwd = DeviceDataParse.ReadString(data, ref offset, 64);
            network.CanSetRegisterType = true;
            network.CanSetRegisterSwitch = true;
            network.RegisterSwitch = DeviceDataParse.ReadInt32(data, ref offset, false);
            network.RegisterType = DeviceDataParse.ReadInt32(data, ref offset, false);
            network.RegisterLength = DeviceDataParse.ReadInt32(data, ref offset, false);
            // The registration payload occupies a fixed 40-byte area; only the stored length is
            // read, capped at 40. A length of 12 reads 12 bytes and the remaining 28 are skipped
            // below.
            int index = 40;
            if (network.RegisterLength < index)
            {
                index = network.RegisterLength;
            }
            byte[] buffer = DeviceDataParse.ReadBytes(data, ref offset, index);
            // Type 0 is shown as spaced hex pairs, e.g. bytes 0x01 0xAB become "01 AB"; any other
            // type is decoded as ASCII text.
            if (network.RegisterType == 0)
            {
                network.RegisterData = BitConverter.ToString(buffer).Replace("-", " ");
            }
            else
            {
                network.RegisterData = System.Text.Encoding.ASCII.GetString(buffer);
            }
            // Advances past the unused part of the 40-byte area so the keepalive fields that
            // follow are read from the right place.
            offset += 40 - index;
            network.CanSetKeeplive = true;
            // Switch and packet type are stored as 32-bit values but kept as ushort, so only the
            // low 16 bits survive.
            network.KeepliveSwitch = (ushort)DeviceDataParse.ReadInt32(data, ref offset, false);
            network.KeepPackType = (ushort)DeviceDataParse.ReadInt32(data, ref offset, false);
            network.KeepliveTime = DeviceDataParse.ReadUInt32(data, ref offset, false);
            network.KeepPackLen = DeviceDataParse.ReadUInt32(data, ref offset, false);
            // The keepalive packet uses the same capped 40-byte area; it is the last field, so no
            // skip follows it.
            index = 40;
            if (network.KeepPackLen < index)
            {
                index = (int)network.KeepPackLen;
            }
            buffer = DeviceDataParse.ReadBytes(data, ref offset, index);
            if (network.KeepPackType == 0)
            {
                network.KeeplivePack = BitConverter.ToString(buffer).Replace("-", " ");
            }
            else
            {
                network.KeeplivePack = System.Text.Encoding.ASCII.GetString(buffer);
            }
        }

        /// <summary>
        /// 配置信息
        /// </summary>
        /// <param name="obj">设备对象</param>
        /// <returns>操作结果</returns>
        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            // Serializes the whole configuration from the object's current state and hands it to
            // the base class to send; the result of that call is returned directly.
            byte[] data = this.SettingToBytes(obj);
            return this.SetC2000SettingV2(obj.MAC, data, 2000, 1, true, 4);
        }

        /// <summary>
        /// 序列化数据
        /// </summary>
        /// <param name="obj">设备对象</param>
        /// <returns>操作结果</returns>
        private byte[] SettingToBytes(BaseDeviceObject obj)
        {
            // Fields are appended in the exact order SettingFromBytes reads them.
            List<byte> datalist = new List<byte>();
            // The password dword fills the four leading bytes that the reader skips.
            datalist.AddRange(DeviceDataParse.ObjectToBytes(obj.VerifyPassword, FieldType.Dword, false, 0));
            datalist.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPAddr));
            datalist.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].LocalPort, FieldType.Dword, false, 0));
            datalist.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPNetMask));
            datalist.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPGateway));
            // Inverted again so a round trip through the device keeps the same UseStaticIP value.
            datalist.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(obj.NetWorkList[0].UseStaticIP)), FieldType.Int, false, 0));
            datalist.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].ServerIP, 64, true));
            datalist.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].ServerPort, FieldType.Int, false, 0));
            datalist.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPDnsServer));
            datalist.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].WorkMode, FieldType.Dword, false, 0));
            // Written as a short holding 1 or 0, matching the reader's test for exactly 1.
            datalist.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].AutoUpload ? 1 : 0, FieldType.Short, false, 0));
            datalist.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].DeviceID, FieldType.Short, false, 0));
            datalist.AddRange(DeviceDataParse.StringToBytes(obj.Name, 20, true));
            // Same per-port socket split as the reader, so the flat socket index maps to the same
            // port.
            int socket_com = obj.SocketList.Length / obj.ComList.Length;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                // Only the first socket of each port supplies the shared work mode and local port;
                // values set on its other sockets are not written.
                datalist.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socket_com].WorkMode, FieldType.Int, false, 0));
                datalist.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socket_com].LocalPort, FieldType.Int, false, 0));
                for (int j = 0; j < socket_com; j++)
                {
                    datalist.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socket_com + j].PeerName, FieldType.String, false, 64));
                    datalist.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socket_com + j].PeerPort, FieldType.Int, false, 0));
                }
                // Likewise only the first socket's UseSocket is written, inverted to match the
                // reader.
                datalist.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(obj.SocketList[i * socket_com].UseSocket)), FieldType.Int, false, 0));
                datalist.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Baudrate, FieldType.Int, false, 0));
                datalist.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Databit, FieldType.Int, false, 0));
                datalist.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Parity, FieldType.Int, false, 0));
                datalist.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Stopbit, FieldType.Int, false, 0));
                datalist.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].FlowCtrl, FieldType.Int, false, 0));
                datalist.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].IntervalTimeout, FieldType.Dword, false, 0));
                datalist.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].MaxFrameLength, FieldType.Dword, false, 0));
                // Zero bytes fill the 16-byte gap the reader skips.
                datalist.AddRange(new byte[16]);
                datalist.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].WorkMode, FieldType.Short, false, 0));
                datalist.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].ComForwardingMode, FieldType.Short, false, 0));
            }
            datalist.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].NetWorkType, FieldType.Int, false, 0));
            datalist.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].APChannel, FieldType.Int, false, 0));
            datalist.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].APSSID, 32, true));
            datalist.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].APPwd, 64, true));
            datalist.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].STASSID, 32, true));
            datalist.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].STAPwd, 64, true));
            datalist.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].RegisterSwitch, FieldType.Dword, false, 0));
            datalist.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].RegisterType, FieldType.Dword, false, 0));
            // Zero-filled 40-byte area: payloads longer than 40 bytes are cut to 40, shorter ones
            // are padded. A 50-byte payload writes length 40; a 10-byte payload writes length 10
            // plus 30 zeros.
            byte[] buffer = new byte[40];
            byte[] data = BaseDeviceObject.RegisterToBytes(obj.NetWorkList[0].RegisterType, obj.NetWorkList[0].RegisterData);
            int length = data.Length;
            if (length > buffer.Length)
            {
                length = buffer.Length;
            }
            Array.Copy(data, buffer, length);
            // The length goes before the fixed area, the order in which the reader takes length
            // and payload.
            datalist.AddRange(DeviceDataParse.ObjectToBytes(length, FieldType.Dword, false, 0));
            datalist.AddRange(buffer);
            datalist.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveSwitch, FieldType.Dword, false, 0));
            datalist.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepPackType, FieldType.Dword, false, 0));
            datalist.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveTime, FieldType.Dword, false, 0));
            // A fresh zeroed buffer so leftover registration bytes do not leak into the keepalive
            // area.
            buffer = new byte[40];
            data = BaseDeviceObject.KeepliveToBytes(obj.NetWorkList[0].KeepPackType, obj.NetWorkList[0].KeeplivePack);
            length = data.Length;
            if (length > buffer.Length)
            {
                length = buffer.Length;
            }
            Array.Copy(data, buffer, length);
            // Length then payload, mirroring the registration block; this is the final field of
            // the layout.
            datalist.AddRange(DeviceDataParse.ObjectToBytes(length, FieldType.Int, false, 0));
            datalist.AddRange(buffer);
            return datalist.ToArray();
        }
        #endregion

        #region 运行状态
        /// <summary>
        /// 获取运行状态信息
        /// </summary>
        /// <param name="obj">设备对象</param>
        /// <returns>操作结果</returns>
        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            // Status reading is delegated entirely to the shared base implementation for this
            // protocol version.
            return this.GetStatusParamV2(obj);
        }
        #endregion


        #region 辅助函数
        /// <summary>
        /// 获取波特率列表
        /// </summary>
        /// <returns></returns>
        private List<KeyValuePair<int, string>> GetBaudrateList()
        {
            // Each baud rate is both the stored value and its display label.
            return new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int,string>(1200,"1200"),
                new KeyValuePair<int,string>(2400,"2400"),
                new KeyValuePair<int,string>(4800,"4800"),
                new KeyValuePair<int,string>(9600,"9600"),
                new KeyValuePair<int,string>(19200,"19200"),
                new KeyValuePair<int,string>(28800,"28800"),
                new KeyValuePair<int,string>(38400,"38400"),
                new KeyValuePair<int,string>(57600,"57600"),
                new KeyValuePair<int,string>(115200,"115200")
            };
        }

        /// <summary>
        /// 获取校验列表
        /// </summary>
        /// <returns></returns>
        private List<KeyValuePair<int, string>> GetParityList()
        {
            // Parity codes 0 to 2 map to localized labels looked up by key, so the text follows
            // the current language.
            return new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int,string>(0,MultiLanguageHelper.GetMultiLanguage("Common.No")),
                new KeyValuePair<int,string>(1,MultiLanguageHelper.GetMultiLanguage("Common.OddCheck")),
                new KeyValuePair<int,string>(2,MultiLanguageHelper.GetMultiLanguage("Common.EvenCheck"))
            };
        }
        /// <summary>
        /// 获取停止位数
        /// </summary>
        /// <returns></returns>
        private List<KeyValuePair<int, string>> GetStopbitList()
        {
            // Stop-bit codes are not bit counts: code 2 means 1.5 and code 3 means 2, so the
            // stored value must be read through this list.
            return new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int,string>(1,"1"),
                new KeyValuePair<int,string>(2,"1.5"),
                new KeyValuePair<int,string>(3,"2")
            };
        }
        /// <summary>
        /// 获取数据位数
        /// </summary>
        /// <returns></returns>
        private List<KeyValuePair<int, string>> GetDatabitList()
        {
            // Data-bit codes equal the bit count, offering 6 to 8.
            return new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int,string>(6,"6"),
                new KeyValuePair<int,string>(7,"7"),
                new KeyValuePair<int,string>(8,"8")
            };
        }
        #endregion
    }
}
