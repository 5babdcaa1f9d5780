/*
 * Fixed binary layout for MQTT settings, packed to 1 byte: Mode at offset 0, three reserved bytes,
 * a 128-byte URL at offset 4, then five 64-byte strings, 452 bytes in all.
 */
using System.Runtime.InteropServices;

namespace LanraBex.Entity
{
    /// <summary>
    /// MQTT设备配置信息
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct MqttCfg
    {
        public byte Mode;

        /// <summary>
        /// Pads Mode out to four bytes so that URL begins at offset 4.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] Reserve;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string URL;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string UserName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string Password;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string ClientId;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string TxTopic;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string RxTopic;
    }
}
