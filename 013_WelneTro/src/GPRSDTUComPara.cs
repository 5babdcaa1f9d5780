/*
 * Holds the settings for a GPRS DTU as plain auto-properties with no logic. They cover the serial
 * link (baud rate, data bits, parity, stop bits), APN and SIM credentials, and heartbeat, offline
 * and reconnect timing. It also holds the forwarding protocol, online and communication mode
 * codes, and lists of specific numbers and timed-online entries. Callers fill it in and read it
 * back, and any range checks happen outside this class.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace WelneTro
{
    // 串口配置通道
    public class GPRSDTUComPara
    {
        public int Baudrate { get; set; }

        public int Databit { get; set; }

        public int Parity { get; set; }// 枚举类型 0表示无

        public int Stopbit { get; set; }

        // APN通道
        public string APNName { get; set; }

        public string APNUserName { get; set; }

        public string APNPassword { get; set; }

        public string SIMPINCode { get; set; }

        public string SIMPUKCode { get; set; }

        // General通道
        public int HeartbeatInterval { get; set; }

        public int AutoOffLineTime { get; set; }

        public int BreakConnectionTimes { get; set; }

        public int BreakConnectionInterval { get; set; }

        public int ForwardingProtocol { get; set; }  // 枚举类型 0x00 – TCP 0x01 – UDP Server 0x02 – UDP Client 后续增加协议将扩充该参数的数值

        public int OnlineMode { get; set; }

        public int WakeupOnlineConfiguration { get; set; }

        // AlwaysOnlineConfiguration，没有结构体，忽略
        public List<string> SpecificNumberItems { get; set; }

        /// <summary>
        /// Each inner list is a raw byte entry for one timed-online item, and nothing here checks
        /// its length or contents.
        /// </summary>
        public List<List<byte>> TimeOnlineItems { get; set; }

        public int MaliciousSMSError { get; set; }

        public int MaliciousSMSShieldingTime { get; set; }

        public int CommunicationMode { get; set; }// 枚举

        public string RegData { get; set; }

        public int NoDataReconnectTime { get; set; }
    }
}
