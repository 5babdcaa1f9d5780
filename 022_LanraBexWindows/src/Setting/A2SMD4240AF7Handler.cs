/*
 * Reads, writes and polls the configuration of one device model through byte buffers exchanged by
 * GetC2000SettingV2, SetC2000SettingV2 and GetC2000StatusData. GetParam fetches the setting buffer
 * and SettingFromBytes decodes it field by field into obj; SetParam has SettingToBytes encode obj
 * in the same order and passes the bytes to SetC2000SettingV2. GetStatusParam fetches a separate
 * status buffer with its own, shorter layout. All parsing moves a running index passed by ref to
 * the DeviceDataParse readers, so the order of reads is the byte layout: inserting, removing or
 * resizing one read shifts every field after it. The writer's order must stay in step with the
 * reader's so that a read-modify-write round trip keeps every field in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanraBex.Entity;

namespace LanraBex.Windows.Setting
{
    /// <summary>
    /// A2SMD4240AF7Handler 
    /// </summary>
    public class A2SMD4240AF7Handler : BaseSettingHandler
    {
        /// <summary>
        /// GetStatusParam rejects any status buffer whose length is not StatusDataLength (144).
        /// </summary>
        public A2SMD4240AF7Handler()
        {
            this.ModelId = 658;
            this.SettingDataLength = 468;
            this.StatusDataLength = 144;
        }

        /// <summary>
        /// 获取设置参数
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool GetParam(BaseDeviceObject obj)
        {
            // Returns false when obj is null or when no setting data comes back; true means obj
            // has been overwritten from the buffer.
            if (obj == null)
            {
                return false;
            }
            
            byte[] settingData = GetC2000SettingV2(obj.MAC, 2000, null, 1);            
            if (settingData == null)
            {
                return false;
            }
            SettingFromBytes(settingData, obj);

            return true;
        }

        /// <summary>
        /// 从byte数组中读取参数到对象中
        /// </summary>
        /// <param name="data"></param>
        /// <param name="obj"></param>
        private void SettingFromBytes(byte[] data, BaseDeviceObject obj)
        {
            // Decoding starts at offset 4, skipping the 4-byte slot that SettingToBytes fills with
            // VerifyPassword, so the rest of the layout lines up with the writer.
            int index = 4;

            NetWorkParameters netWorkParameters = new NetWorkParameters();
            netWorkParameters.IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index));
            netWorkParameters.LocalPort = DeviceDataParse.ReadInt32(data, ref index);
            netWorkParameters.IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index));
            netWorkParameters.IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index));
            // The device flag has the opposite sense. Convert.ToBoolean turns any nonzero value
            // into true and the ! inverts it, so raw 0 gives UseStaticIP 1, and raw 1 or any other
            // nonzero value gives 0. SettingToBytes applies the same inversion on the way back.
            netWorkParameters.UseStaticIP = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref index)));
            // Read as a 64-wide field, matching the width 64 that SettingToBytes passes to
            // StringToBytes; the name below uses width 20 on both sides in the same way.
            netWorkParameters.ServerIP = DeviceDataParse.ReadString(data, ref index, 64);
            netWorkParameters.ServerPort = DeviceDataParse.ReadInt32(data, ref index);
            netWorkParameters.IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index));
            netWorkParameters.WorkMode = DeviceDataParse.ReadUInt32(data, ref index);
            // AutoUpload is true only when the 16-bit value is exactly 1; any other value, such as
            // 2, reads as false.
            netWorkParameters.AutoUpload = DeviceDataParse.ReadInt16(data, ref index) == 1;
            netWorkParameters.DeviceID = DeviceDataParse.ReadUInt16(data, ref index);
            // This buffer has no separate Modbus port field, so ModbusPort mirrors LocalPort.
            netWorkParameters.ModbusPort = netWorkParameters.LocalPort;
            obj.Name = DeviceDataParse.ReadString(data, ref index, 20);
            // NetWorkList, SocketList and ComList must already be allocated on obj; this method
            // fills existing slots and never resizes them.
            obj.NetWorkList[0] = netWorkParameters;

            // Sockets are split evenly among COM ports by integer division. With 4 sockets and 2
            // ports, each port owns 2, and port i uses slots i*2 and i*2+1. With 5 sockets and 2
            // ports, slot 4 is left untouched. A ComList of length 0 makes this throw
            // DivideByZeroException.
            int singleComPortSocketCount = obj.SocketList.Length / obj.ComList.Length;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                // Each port stores one work mode and one local port, which are copied into every
                // socket of that port; only the peer name and peer port are stored per socket.
                int socketType = DeviceDataParse.ReadInt32(data, ref index);
                int localPort = DeviceDataParse.ReadInt32(data, ref index);
                for (int j = 0; j < singleComPortSocketCount; j++)
                {
                    SocketParameters socket = new SocketParameters();
                    socket.ComIndex = i;
                    socket.WorkMode = socketType;
                    socket.LocalPort = localPort;
                    socket.PeerName = DeviceDataParse.ReadString(data, ref index, 64);
                    socket.PeerPort = DeviceDataParse.ReadInt32(data, ref index);
                    obj.SocketList[i * singleComPortSocketCount + j] = socket;
                }

                // The use flag is likewise one inverted value per port, applied to all of its
                // sockets. It follows the per-socket entries, so it is set in a second loop once
                // those socket objects exist.
                int useSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref index)));
                for (int j = 0; j < singleComPortSocketCount; j++)
                {
                    obj.SocketList[i * singleComPortSocketCount + j].UseSocket = useSocket;
                }

                ComParameters com = new ComParameters();
                com.ComIndex = i;
                com.Baudrate = DeviceDataParse.ReadInt32(data, ref index);
                com.Databit = DeviceDataParse.ReadInt32(data, ref index);
                com.Parity = DeviceDataParse.ReadInt32(data, ref index);
                com.Stopbit = DeviceDataParse.ReadInt32(data, ref index);
                com.FlowCtrl = DeviceDataParse.ReadInt32(data, ref index);
                com.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref index);
                com.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref index);
                // These 16 bytes must stay in step with the 16 zero bytes that SettingToBytes
                // writes at the same place.
                index += 16;//保留位暂时跳过
                com.WorkMode = DeviceDataParse.ReadInt16(data, ref index);
                com.ComForwardingMode = DeviceDataParse.ReadInt16(data, ref index);
                obj.ComList[i] = com;
            }
            
            // After the last port comes the wireless block. SSIDs use the UTF-8 reader and
            // passwords the plain string reader, and SettingToBytes keeps the same pairing.
            netWorkParameters.NetWorkType = DeviceDataParse.ReadInt32(data, ref index);
            netWorkParameters.APChannel = DeviceDataParse.ReadInt32(data, ref index);
            netWorkParameters.APSSID = DeviceDataParse.ReadStringByUTF8(data, ref index, 32);
            netWorkParameters.APPwd = DeviceDataParse.ReadString(data, ref index, 64);
            netWorkParameters.STASSID = DeviceDataParse.ReadStringByUTF8(data, ref index, 32);
            netWorkParameters.STAPwd = DeviceDataParse.ReadString(data, ref index, 64);
            netWorkParameters.WIFIDHCP = DeviceDataParse.ReadUInt32(data, ref index);
            netWorkParameters.WIFIIP = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index));
            netWorkParameters.WIFIMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index));
            netWorkParameters.WIFIGate = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index));

            //设置界面是否显示部分框
            netWorkParameters.CanSetIOParam = true;
            // These switches are fixed for this model and do not depend on the buffer contents.
            netWorkParameters.CanSetDevicePwd = true;
            netWorkParameters.CanSetModbusPort = false;
            netWorkParameters.CanSetAPPwd = false;
            netWorkParameters.CanSetSTAIP = false;
            netWorkParameters.CanSetDDNS = false;
            netWorkParameters.CanSetRouteTable = false;

            netWorkParameters.CanSetWIFIFrequency = true;


            
        }

        /// <summary>
        /// 写设置参数到设备
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool SetParam(BaseDeviceObject obj)
        {
            // Returns false for a null obj; otherwise it returns the result of SetC2000SettingV2
            // as is.
            if (obj == null)
            {
                return false;
            }
          
            // Called without passwordBigEndian, so the password is encoded with the false flag,
            // the same flag used for every other numeric field here.
            byte[] settingData = SettingToBytes(obj);
            return SetC2000SettingV2(obj.MAC, settingData, 2000, 1, true, 4);
        }

        /// <summary>
        /// 把属性对象转变为byte[]数据
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="passwordBigEndian"></param>
        /// <returns></returns>
        private byte[] SettingToBytes(BaseDeviceObject obj, bool passwordBigEndian = false)
        {
            // Fields are appended in exactly the order SettingFromBytes reads them, starting with
            // the 4-byte password slot that the reader skips.
            List<byte> settingBody = new List<byte>();
            if (passwordBigEndian)
            {
                settingBody.AddRange(DeviceDataParse.ObjectToBytes(obj.VerifyPassword, FieldType.UInt32, true));
            }
            else
            {
                settingBody.AddRange(DeviceDataParse.ObjectToBytes(obj.VerifyPassword, FieldType.UInt32, false));  
            }
         
            settingBody.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPAddr));//4B 
            settingBody.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].LocalPort, FieldType.UInt32, false));//4B  
            settingBody.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPNetMask));//4B  
            settingBody.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPGateway));//4B  
            // Inverts UseStaticIP back to the device's sense, so 1 is written as 0 and 0 as 1.
            settingBody.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(obj.NetWorkList[0].UseStaticIP)), FieldType.Int32, false));
            settingBody.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].ServerIP, 64));
            settingBody.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].ServerPort, FieldType.Int32, false));
            settingBody.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPDnsServer));
            settingBody.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].WorkMode, FieldType.UInt32, false));
            settingBody.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].AutoUpload ? 1 : 0, FieldType.Int16, false));
            settingBody.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].DeviceID, FieldType.Int16, false));
            settingBody.AddRange(DeviceDataParse.StringToBytes(obj.Name, 20));

            // Uses the same split as SettingFromBytes. Per-port values are taken from the first
            // socket of each port (index i*count), because the reader gave all sockets of a port
            // the same work mode, local port and use flag; edits to those fields on other sockets
            // of the port are not written.
            int singleComPortSocketCount = obj.SocketList.Length / obj.ComList.Length;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                settingBody.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * singleComPortSocketCount].WorkMode, FieldType.Int32, false));
                settingBody.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * singleComPortSocketCount].LocalPort, FieldType.Int32, false));

                for (int j = 0; j < singleComPortSocketCount; j++)
                {
                    // PeerName goes through ObjectToBytes with FieldType.String and width 64,
                    // matching the 64-wide ReadString on the read side.
                    settingBody.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * singleComPortSocketCount + j].PeerName, FieldType.String,false, 64));
                    settingBody.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * singleComPortSocketCount + j].PeerPort, FieldType.Int32, false));
                }
                settingBody.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(obj.SocketList[i * singleComPortSocketCount].UseSocket)), FieldType.Int32, false));

                settingBody.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Baudrate, FieldType.Int32, false));
                settingBody.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Databit, FieldType.Int32, false));
                settingBody.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Parity, FieldType.Int32, false));
                settingBody.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Stopbit, FieldType.Int32, false));
                settingBody.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].FlowCtrl, FieldType.Int32, false));
                settingBody.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].IntervalTimeout, FieldType.UInt32, false));
                settingBody.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].MaxFrameLength, FieldType.UInt32, false));
                settingBody.AddRange(new byte[16]);//保留16位
                settingBody.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].WorkMode, FieldType.Int16, false));
                settingBody.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].ComForwardingMode, FieldType.Int16, false));

            }

            // The wireless block follows the last port, mirroring the reader's tail field for
            // field.
            settingBody.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].NetWorkType, FieldType.Int32, false));
            settingBody.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].APChannel, FieldType.Int32, false));
            settingBody.AddRange(DeviceDataParse.StringToUTF8Bytes(obj.NetWorkList[0].APSSID, 32));
            settingBody.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].APPwd, 64));
            settingBody.AddRange(DeviceDataParse.StringToUTF8Bytes(obj.NetWorkList[0].STASSID, 32));
            settingBody.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].STAPwd, 64));
            settingBody.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].WIFIDHCP, FieldType.Int32, false));
            settingBody.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].WIFIIP));
            settingBody.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].WIFIMask));
            settingBody.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].WIFIGate));

            return settingBody.ToArray();
            
        }

        /// <summary>
        /// The status layout differs from the setting layout. It starts at offset 0 with no
        /// password slot, has one socket entry per COM port stored at SocketList[i], and carries
        /// connection and flow-control status words but no reserved bytes.
        /// </summary>
        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            // Any exception during the fetch or parse is caught, and the method still returns
            // true. Obj then keeps whatever was assigned before the failure, for example a new
            // NetWorkList[0] while some ports are unchanged.
            try
            {
                byte[] statusData = GetC2000StatusData(obj.MAC, StatusDataLength, 1000);
                // Returns false before any field of obj is touched when nothing comes back or the
                // length is not exactly StatusDataLength.
                if (statusData == null||statusData.Length!= StatusDataLength)
                {
                    return false;
                }

                int index = 0;
                NetWorkParameters netWorkParameters = new NetWorkParameters();
                netWorkParameters.IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(statusData, ref index));//4B  
                netWorkParameters.IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(statusData, ref index));
                netWorkParameters.IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(statusData, ref index));
                netWorkParameters.IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(statusData, ref index));

                // NetWorkList[0] is replaced by an object holding only these four addresses;
                // values earlier loaded by GetParam are not carried over.
                obj.NetWorkList[0] = netWorkParameters;

                for (int i = 0; i < obj.ComList.Length; i++)
                {
                    SocketParameters socket = new SocketParameters();
                    socket.ComIndex = i;
                    socket.WorkMode = DeviceDataParse.ReadInt32(statusData, ref index);
                    socket.LocalPort = DeviceDataParse.ReadInt32(statusData, ref index);
                    // PeerName and PeerPort are each read twice. The 64-wide string and the first
                    // port only advance the index, and the later IP (decoded from a UInt32) and
                    // port replace them.
                    socket.PeerName = DeviceDataParse.ReadString(statusData, ref index, 64);
                    socket.PeerPort = DeviceDataParse.ReadInt32(statusData, ref index);
                    socket.UseSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(statusData, ref index)));
                    // A value of 1 maps to the localized Connected text; any other value maps to
                    // NotConnected.
                    int connectStatus = DeviceDataParse.ReadInt32(statusData, ref index);

                    socket.ConnectionStatus = connectStatus == 1 ? WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.Connected") : WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.NotConnected");
                    socket.PeerName = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(statusData, ref index));
                    socket.PeerPort = DeviceDataParse.ReadInt32(statusData, ref index);
                    obj.SocketList[i] = socket;

                    ComParameters com = new ComParameters();
                    com.ComIndex = i;
                    com.Baudrate = DeviceDataParse.ReadInt32(statusData, ref index);
                    com.Databit = DeviceDataParse.ReadInt32(statusData, ref index);
                    com.Parity = DeviceDataParse.ReadInt32(statusData, ref index);
                    com.Stopbit = DeviceDataParse.ReadInt32(statusData, ref index);
                    com.FlowCtrl = DeviceDataParse.ReadInt32(statusData, ref index);
                    // FlowCtrlStatus exists only in the status layout and sits between FlowCtrl
                    // and IntervalTimeout, so reads after it are offset by 4 bytes compared with
                    // the setting layout.
                    com.FlowCtrlStatus = DeviceDataParse.ReadInt32(statusData, ref index);
                    com.IntervalTimeout = DeviceDataParse.ReadUInt32(statusData, ref index);
                    com.MaxFrameLength = DeviceDataParse.ReadUInt32(statusData, ref index);
                    com.WorkMode = DeviceDataParse.ReadInt16(statusData, ref index);

                    com.ComForwardingMode = DeviceDataParse.ReadInt16(statusData, ref index);
                    com.ShowComForwardingModeByStatus = true;
                    obj.ComList[i] = com;
                }
            }
            catch (Exception)
            {
                //ignore
            }

            return true;
        }
    }
}
