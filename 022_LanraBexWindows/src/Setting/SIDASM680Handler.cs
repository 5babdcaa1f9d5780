/*
 * Handles one device model. Its configuration goes through the base handler's C2000 V2 get and set
 * calls with the shared 1000-style conversion, while its live status is parsed here.
 * GetStatusParam fetches a fixed-length status record and walks it with a running offset. It fills
 * the network entry, plus one socket and one COM entry per COM, of the passed object.
 */
using System;
using LanraBex.Entity;
using LanraBex.Windows.Common;

namespace LanraBex.Windows.Setting
{
    public class SIDASM680Handler : BaseSettingHandler
    {
        public SIDASM680Handler()
        {
            ModelId = 5220;

            SettingDataLength = 252;
            // For one COM, the status layout below comes to 16 network bytes plus 128 bytes per
            // COM, which equals this length.
            StatusDataLength = 144;
        }

        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null) return false;

            const int peerPort = 2000;// C2000_CMD_GET_PARAM_V2端口
            byte[] received = GetC2000SettingV2(obj.MAC, peerPort);
            if (received == null) return false;

            SettingFromBytes1000(received, obj);
            return true;
        }

        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null) return false;

            byte[] buffer = SettingToBytes1000(obj);

            return SetC2000SettingV2(obj.MAC, buffer);
        }

        /// <summary>
        /// 获取状态数据
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            if (obj == null) return false;
            try
            {
                byte[] received = GetC2000StatusData(obj.MAC, StatusDataLength);
                // Any reply whose length differs from StatusDataLength is rejected before parsing.
                if (received == null || received.Length != StatusDataLength) return false;
                int offset = 0;

                //networklist
                var networkObj = new NetWorkParameters();
                // Status carries only the four addresses. The new entry replaces slot 0, so fields
                // of the old entry that status does not carry are not kept.
                networkObj.IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(received, ref offset, false));
                networkObj.IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(received, ref offset, false));
                networkObj.IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(received, ref offset, false));
                networkObj.IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(received, ref offset, false));
                obj.NetWorkList[0] = networkObj;

                // Sockets&COMs
                int socketCountPerCom = obj.SocketList.Length / obj.ComList.Length;
                // Status holds one socket per COM, stored at SocketList[i] whatever the ratio of
                // sockets to COMs.
                for (int i = 0; i < obj.ComList.Length; i++)
                {
                    // Socket
                    var socketObj = new SocketParameters();
                    socketObj.ComIndex = i;
                    socketObj.WorkMode = DeviceDataParse.ReadInt32(received, ref offset, false);
                    // Ports are 16-bit values, each padded to 4 bytes, hence the extra 2 after
                    // each read.
                    socketObj.LocalPort = DeviceDataParse.ReadUInt16(received, ref offset, false); offset += 2;
                    socketObj.PeerName = DeviceDataParse.ReadString(received, ref offset, 64);
                    socketObj.PeerPort = DeviceDataParse.ReadUInt16(received, ref offset, false); offset += 2;
                    // Inverted as in the settings record: 0 on the wire gives UseSocket 1.
                    socketObj.UseSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(received, ref offset, false)));
                    int ConnectionStatus = DeviceDataParse.ReadInt32(received, ref offset, false);
                    // Only the value 1 counts as connected; any other value shows the
                    // not-connected label.
                    socketObj.ConnectionStatus = ConnectionStatus == 1 ? WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.Connected") : WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.NotConnected");

                    // The peer address and port that follow overwrite the name and port read
                    // above, so the status shows the peer as a dotted address.
                    socketObj.PeerName = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(received, ref offset, false));
                    socketObj.PeerPort = DeviceDataParse.ReadUInt16(received, ref offset, false); offset += 2;
                    obj.SocketList[i] = socketObj;

                    // Com
                    var comObj = new ComParameters();
                    comObj.ComIndex = i;
                    comObj.Baudrate = DeviceDataParse.ReadInt32(received, ref offset, false);
                    comObj.Databit = DeviceDataParse.ReadInt32(received, ref offset, false);
                    comObj.Parity = DeviceDataParse.ReadInt32(received, ref offset, false);
                    comObj.Stopbit = DeviceDataParse.ReadInt32(received, ref offset, false);
                    comObj.FlowCtrl = DeviceDataParse.ReadInt32(received, ref offset, false);
                    comObj.FlowCtrlStatus = DeviceDataParse.ReadInt32(received, ref offset, false);
                    comObj.IntervalTimeout = DeviceDataParse.ReadUInt32(received, ref offset, false);
                    comObj.MaxFrameLength = DeviceDataParse.ReadUInt32(received, ref offset, false);
                    comObj.WorkMode = DeviceDataParse.ReadInt32(received, ref offset, false); ;
                    obj.ComList[i] = comObj;
                }
            }
            catch (Exception exc)
            {

            }
            // Returns true even after an exception in the parse, leaving in place the fields
            // assigned before it. False comes only from a null object or a missing or wrong-length
            // reply.
            return true;
        }



    }
}
