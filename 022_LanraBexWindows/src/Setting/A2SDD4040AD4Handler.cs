/*
 * Parameter handler for model id 5131, built on BaseSettingHandler. GetParam and SetParam move the
 * whole settings block between the device, addressed by the object's MAC, and a BaseDeviceObject.
 * They use the base class's C2000 V2 read and write calls together with SettingFromBytes1000 and
 * SettingToBytes1000. GetStatusParam reads a separate status block and decodes it field by field
 * into the object's network, socket and COM entries. Each method returns false at once for a null
 * object.
 */
using System;
using LanraBex.Entity;
using LanraBex.Windows.Common;

namespace LanraBex.Windows.Setting
{
    /// <summary>
    /// xDR系列设备参数处理类
    /// </summary>
    public class A2SDD4040AD4Handler : BaseSettingHandler
    {
        /// <summary>
        /// 构造类
        /// </summary>
        public A2SDD4040AD4Handler()
        {
            ModelId = 5131;

            // These are the expected sizes of the settings and status blocks. GetStatusParam
            // rejects a status block of any other size.
            SettingDataLength = 252;
            StatusDataLength = 144;
        }

        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }

            // A null result from the read counts as failure, and the object is left unchanged.
            byte[] data = GetC2000SettingV2(obj.MAC, 2000);
            if (data == null)
            {
                return false;
            }

            SettingFromBytes1000(data, obj);
            return true;
        }

        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }

            byte[] data = SettingToBytes1000(obj);
            bool bRet = SetC2000SettingV2(obj.MAC, data, 2000, -1, true, 4);
            return bRet;
        }

        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }

            try
            {
                byte[] data = GetC2000StatusData(obj.MAC, StatusDataLength);
                // Only a block of exactly StatusDataLength bytes, 144, is decoded.
                if (data == null || data.Length != StatusDataLength)
                {
                    return false;
                }

                // iIndex advances as each Read call consumes bytes. Four 4-byte address values
                // fill bytes 0 to 15 and make up the first network entry.
                Int32 iIndex = 0;
                NetWorkParameters network = new NetWorkParameters();
                network.IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref iIndex, false));
                network.IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref iIndex, false));
                network.IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref iIndex, false));
                network.IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref iIndex, false));
                obj.NetWorkList[0] = network;

                // Each COM port takes 92 bytes of socket data, including three skipped 2-byte gaps
                // and a 64-byte name, followed by 36 bytes of serial data, 128 bytes in all. So
                // the 144-byte block, 16 plus 128, holds exactly one port.
                for (int i = 0; i < obj.ComList.Length; i++)
                {
                    SocketParameters socket = new SocketParameters();
                    socket.ComIndex = i;
                    socket.WorkMode = DeviceDataParse.ReadInt32(data, ref iIndex, false);
                    socket.LocalPort = DeviceDataParse.ReadUInt16(data, ref iIndex, false);
                    iIndex += 2;
                    socket.PeerName = DeviceDataParse.ReadString(data, ref iIndex, 64);
                    socket.PeerPort = DeviceDataParse.ReadUInt16(data, ref iIndex, false);
                    iIndex += 2;
                    // Any non-zero value becomes 1, and zero stays 0.
                    socket.UseSocket = Convert.ToInt32(Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref iIndex, false)));
                    Int32 iStatus = DeviceDataParse.ReadInt32(data, ref iIndex, false);
                    // A status of 1 shows the localized connected text, and every other value
                    // shows the not-connected text.
                    socket.ConnectionStatus = iStatus == 1 ? Convert.ToString((WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.Connected"))) : Convert.ToString((WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.NotConnected")));
                    socket.PeerName = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref iIndex, false));
                    socket.PeerPort = DeviceDataParse.ReadUInt16(data, ref iIndex, false);
                    iIndex += 2;

                    obj.SocketList[i] = socket;

                    ComParameters com = new ComParameters();
                    com.ComIndex = i;
                    com.Baudrate = DeviceDataParse.ReadInt32(data, ref iIndex, false);
                    com.Databit = DeviceDataParse.ReadInt32(data, ref iIndex, false);
                    com.Parity = DeviceDataParse.ReadInt32(data, ref iIndex, false);
                    com.Stopbit = DeviceDataParse.ReadInt32(data, ref iIndex, false);
                    com.FlowCtrl = DeviceDataParse.ReadInt32(data, ref iIndex, false);
                    com.FlowCtrlStatus = DeviceDataParse.ReadInt32(data, ref iIndex, false);
                    com.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref iIndex, false);
                    com.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref iIndex, false);
                    com.WorkMode = DeviceDataParse.ReadInt32(data, ref iIndex, false);

                    obj.ComList[i] = com;
                }
            }
            catch (Exception)
            {
            }
            // Exceptions raised while decoding are caught above and true is still returned. Any
            // entries assigned before the exception are kept.
            return true;
        }
    }
}
