/*
 * Reads and writes one device model's settings block as a flat byte layout. GetParam fetches the
 * block by MAC, and SettingFromBytes walks it with one advancing index: network fields first, then
 * one fixed-size record per ComList entry, then three trailing lower-device fields. SocketList is
 * rebuilt from array sizes, not from the data. SettingToBytes emits the same fields in the same
 * order, so SetParam sends a block that GetParam can read back. The fixed baud rate, data bit and
 * parity option lists are attached to the object after each successful read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using WelneTro.Utility.MultiLanguage;

using LanraBex.Entity;
using LanraBex.Helper;
using LanraBex.Message;

namespace LanraBex.Windows.Setting
{
    /// <summary>
    /// 型号 789 [0x0315]
    /// </summary>
    public class C2SHH0301CK2Handler : BaseSettingHandler
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public C2SHH0301CK2Handler()
        {
            ModelId = 789; //0x0315
            // The network fields take 24 bytes, each COM record 56 and the trailing fields 12, so
            // four COM entries give 24 + 4 × 56 + 12 = 260.
            SettingDataLength = 260;
        }

        /// <summary>
        /// 网络配置等信息
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }

            byte[] data = GetC2000SettingV2(obj.MAC, 2000, null, -1);

            // When no block comes back, false is returned and obj is left untouched.
            if (data == null)
            {
                return false;
            }
            SettingFromBytes(data, obj);

            // The option lists are replaced only after parsing, so a failed read keeps whatever
            // lists the object already had.
            obj.BaudrateList = GetBaudrateList();
            obj.DataBitList = GetDatabitList();
            obj.ParityList = GetParityList();
            return true;
        }

        private void SettingFromBytes(byte[] data, BaseDeviceObject obj)
        {
            // Every Read call and every manual skip advances iStartIndex, so the statement order
            // below is the byte layout; moving a line shifts every later field.
            int iStartIndex = 0;

            NetWorkParameters netObj = new NetWorkParameters();
            netObj.UseStaticIP = DeviceDataParse.ReadInt32(data, ref iStartIndex, false);
            // Each address is stored as one 32-bit value and converted to dotted text.
            netObj.IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref iStartIndex, false));
            netObj.IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref iStartIndex, false));
            netObj.IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref iStartIndex, false));
            netObj.IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref iStartIndex, false));
            netObj.LowerDeviceCom = DeviceDataParse.ReadInt32(data, ref iStartIndex, false);

            obj.NetWorkList[0] = netObj;

            //按串口设置Socket的参数
            int iSocketNumOfEachCom = obj.SocketList.Length / obj.ComList.Length;
            // Sockets are split evenly over the COM ports. With 8 sockets and 4 ports each port
            // gets 2, so socket 5 maps to port 5 / 2 = 2 with LocalPort 6. When there are fewer
            // sockets than ports the quotient is 0 and each socket uses its own index as the port.
            for (int i = 0; i < obj.SocketList.Length; i++)
            {
                SocketParameters socketObj = new SocketParameters();

                socketObj.ComIndex = iSocketNumOfEachCom > 0 ? i / iSocketNumOfEachCom : i;
                socketObj.LocalPort = i + 1;
                obj.SocketList[i] = socketObj;
            }

            for (int i = 0; i < obj.ComList.Length; i++)
            {
                ComParameters comObj = new ComParameters();
                comObj.ComIndex = i;
                // Each COM record is four ints, a 4-byte gap, four more ints and 20 reserved
                // bytes, 56 bytes in all.
                comObj.Baudrate = DeviceDataParse.ReadInt32(data, ref iStartIndex, false);
                comObj.Databit = DeviceDataParse.ReadInt32(data, ref iStartIndex, false);
                comObj.Parity = DeviceDataParse.ReadInt32(data, ref iStartIndex, false); //校验位
                comObj.Stopbit = DeviceDataParse.ReadInt32(data, ref iStartIndex, false);
                // Skips the field that SettingToBytes writes as zero.
                iStartIndex += 4;
                comObj.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref iStartIndex, false);
                comObj.TotalTimeout = DeviceDataParse.ReadInt32(data, ref iStartIndex, false);
                comObj.CollectCycle = DeviceDataParse.ReadInt32(data, ref iStartIndex, false);
                comObj.WorkMode = DeviceDataParse.ReadInt32(data, ref iStartIndex, false);
                // Skips the reserved tail of the record.
                iStartIndex += 20;
                obj.ComList[i] = comObj;
            }

            // The trailing fields come after all COM records, so they can only be read once the
            // loop has consumed every record.
            netObj.LowerDeviceCacheVisibility = Visibility.Hidden;
            // Any nonzero value reads as true.
            netObj.LowerDeviceCache = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref iStartIndex, false));
            netObj.LowerDeviceActiveTime = DeviceDataParse.ReadInt32(data, ref iStartIndex, false);
            netObj.LowerDeviceValidTime = DeviceDataParse.ReadInt32(data, ref iStartIndex, false);
        }

        /// <summary>
        /// 设置参数
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }

            // The block is built from the object's current state, and the device call's result is
            // returned as is.
            byte[] data = SettingToBytes(obj);

            bool bStatus = SetC2000SettingV2(obj.MAC, data, 2000, -1, true, 4);

            return bStatus;
        }

        private byte[] SettingToBytes(BaseDeviceObject obj)
        {
            var bufList = new List<byte>();
            // Only the first NetWorkList entry is written, matching the single entry GetParam
            // fills.
            bufList.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].UseStaticIP, FieldType.Int32));
            //设置使用静态IP
            bufList.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPAddr));  //网络配置
            bufList.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPNetMask));
            bufList.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPGateway));
            bufList.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPDnsServer));
            bufList.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].LowerDeviceCom, FieldType.Int32));
            for (int i = 0; i < obj.ComList.Length; i++)//串口设置
            {
                bufList.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Baudrate, FieldType.Int32));
                bufList.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Databit, FieldType.Int32));
                bufList.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Parity, FieldType.Int32));
                bufList.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Stopbit, FieldType.Int32));
                // Zero filler for the 4 bytes GetParam skips, which keeps every later field at the
                // offset the reader expects.
                bufList.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.Int32));
                bufList.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].IntervalTimeout, FieldType.Int32));
                bufList.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].TotalTimeout, FieldType.UInt32));
                bufList.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].CollectCycle, FieldType.UInt32));
                bufList.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].WorkMode, FieldType.UInt32));
                // Twenty zero bytes close each 56-byte record.
                bufList.AddRange(new byte[20]); //预留
            }
            // Convert.ToInt32 turns the flag into 1 or 0, the inverse of the read side.
            bufList.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(obj.NetWorkList[0].LowerDeviceCache), FieldType.Int32));
            bufList.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].LowerDeviceActiveTime, FieldType.Int32));
            bufList.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].LowerDeviceValidTime, FieldType.Int32));

            return bufList.ToArray();
        }
        /// <summary>
        /// 获取状态参数
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            // A null object returns false before the base class is asked.
            if (obj == null)
            {
                return false;
            }

            return base.GetStatusParam(obj);
        }

        private List<KeyValuePair<int, string>> GetDatabitList()
        {
            // Only 8 data bits is offered.
            var dtList = new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>(8, "8"),
            };

            return dtList;
        }

        private List<KeyValuePair<int, string>> GetBaudrateList()
        {
            // The key is the value stored in Baudrate; the text is what is shown.
            var buList = new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>(2400, "2400"),
                new KeyValuePair<int, string>(4800, "4800"),
                new KeyValuePair<int, string>(9600, "9600"),
                new KeyValuePair<int, string>(19200, "19200"),
                new KeyValuePair<int, string>(28800, "28800"),
                new KeyValuePair<int, string>(38400, "38400"),
                new KeyValuePair<int, string>(57600, "57600"),
                new KeyValuePair<int, string>(115200, "115200"),
            };

            return buList;
        }

        private List<KeyValuePair<int, string>> GetParityList()
        {
            // Parity codes 0, 1 and 2 map to none, odd and even, with labels looked up in the
            // current language.
            var paList = new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("Common.No")),
                new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.OddCheck")),
                new KeyValuePair<int, string>(2, MultiLanguageHelper.GetMultiLanguage("Common.EvenCheck")),
            };

            return paList;
        }
    }
}
