/*
 * Plain record of one virtual COM connection: connection ID, device MAC, serial port index, model
 * ID, IP and port.
 */
using System;

namespace LanraBex.Entity
{
    /// <summary>
    /// Vcom连接信息
    /// </summary>
    public class ComConnectedInfo
    {
        public Int32 ConnectedID { get; set; }
        public String MAC { get; set; }
        public Int16 C2000ComIndex { get; set; }
        public int C2000ModelID { get; set; }
        public String C2000IP { get; set; }
        public int C2000Port { get; set; }
    }
}
