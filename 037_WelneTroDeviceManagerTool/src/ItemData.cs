/*
 * Describes one device write action, a restart or a factory restore, selected by a type string.
 * The constructor fixes the register count, the command code and the byte buffers to send. Address
 * reads the target register from the attached DevicePointConfigInfo. Address returns 0 until
 * DevicePointConfigInfo is set, or when the type is neither of the two. Any other type string
 * leaves Buffers null and both counts at zero.
 */
using System;
using System.Linq;
using System.Text;

namespace WelneTro.DeviceManagerTool
{
    public class ItemData
    {
        private string m_Type;
        private int m_AddressCount;
        private int m_Command;
        private byte[][] m_Buffers;

        public string Type
        {
            get
            {
                return m_Type;
            }
            set
            {
                m_Type = value;
            }
        }

        public DevicePointConfigInfo DevicePointConfigInfo;

        public int Address
        {
            get
            {
                switch (m_Type)
                {
                    case "Restart":
                        if (DevicePointConfigInfo != null)
                        {
                            // Keeps only the last four decimal digits, so a configured
                            // RestartAddress of 40101 yields 101.
                            return DevicePointConfigInfo.RestartAddress % 10000;
                        }
                        break;
                    case "Restore":
                        if (DevicePointConfigInfo != null)
                        {
                            return DevicePointConfigInfo.RestoreAddress % 10000;
                        }
                        break;
                }
                return 0;
            }
        }
        public int AddressCount
        {
            get
            {
                return m_AddressCount;
            }
        }
        public int Command
        {
            get
            {
                return m_Command;
            }
        }

        public byte[][] Buffers
        {
            get
            {
                return m_Buffers;
            }
            set
            {
                m_Buffers = value;
            }
        }

        public ItemData(string type)
        {
            m_Type = type;
            switch (type)
            {
                case "Restart"://重启
                    m_AddressCount = 1;
                    m_Command = 0x10;
                    // Restart carries two 2-byte words, one buffer per word.
                    m_Buffers = new byte[2][];
                    m_Buffers[0] = BitConverter.GetBytes((ushort)(0xA55A));
                    // BitConverter yields bytes in machine order, and reversing puts the high byte
                    // first on a little-endian machine, so 0xA55A becomes A5 5A.
                    Array.Reverse(m_Buffers[0]);
                    m_Buffers[1] = BitConverter.GetBytes((ushort)(0x5AA5));
                    Array.Reverse(m_Buffers[1]);
                    break;
                case "Restore"://恢复出厂
                    m_AddressCount = 1;
                    m_Command = 0x10;
                    m_Buffers = new byte[1][];
                    m_Buffers[0] = BitConverter.GetBytes((ushort)(0x0055));
                    Array.Reverse(m_Buffers[0]);
                    break;
            }
        }
    }
}
