/*
 * Holds a command preset made of a Com number, a timeout and a list of hex command strings, and
 * converts it to and from a fixed binary layout. The layout is four integer header fields (Com,
 * command count, a device-type field written as 0 and ignored on read, and timeout). These are
 * followed by slots, each a length field plus a 40-byte command buffer. ToBytes always emits 30
 * slots, while FromBytes reads as many slots as the stored count says. The two static helpers
 * translate between space-separated hex text and bytes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LanraBex.Entity;
using LanraBex.Message;
using LanraBex.Windows.Common;
using FieldType = LanraBex.Entity.FieldType;
using DeviceDataParse = LanraBex.Entity.DeviceDataParse;

namespace LanraBex.Windows.Dialog
{
    public class ComPresetCommandInfo : INotifyPropertyChanged
    {
        private int m_Com;
        public int Com
        {
            get
            {
                return m_Com;
            }
            set
            {
                m_Com = value;
                OnPropertyChanged("Com");
            }
        }
        private uint m_TimeOut = 2000;
        public uint TimeOut
        {
            get
            {
                return m_TimeOut;
            }
            set
            {
                this.m_TimeOut = value;
            }
        }
        private List<string> m_CommandList = new List<string>();
        public List<string> CommandList
        {
            get
            {
                return m_CommandList;
            }
            set
            {
                m_CommandList = value;
                OnPropertyChanged("CommandList");
            }
        }

        /// <summary>
        /// Commands are appended to the existing CommandList without clearing it first. Each slot
        /// reads a length and 40 bytes; the length is clamped to 40, and a zero or negative length
        /// stores an empty string so list positions stay aligned with slot positions.
        /// </summary>
        public void FromBytes(byte[] data)
        {
            int pos = 0;
            this.Com = DeviceDataParse.ReadInt32(data, ref pos, true);
            int cmdCount = DeviceDataParse.ReadInt32(data, ref pos, true);
            int deviceType = DeviceDataParse.ReadInt32(data, ref pos, true);
            this.TimeOut = DeviceDataParse.ReadUInt32(data, ref pos, true);
           
            if (cmdCount > 0)
            {
                for (int i = 0; i < cmdCount; i++)
                {
                    int cmdLen = DeviceDataParse.ReadInt32(data, ref pos, true);
                    byte[] sendCmdBuf = DeviceDataParse.ReadBytes(data, ref pos, 40);
                    if (cmdLen > 0)
                    {
                        if (cmdLen > sendCmdBuf.Length)
                        {
                            cmdLen = sendCmdBuf.Length;
                        }
                       
                        string hexText = BytesToStringCommand(sendCmdBuf, cmdLen);
                        this.CommandList.Add(hexText);
                    }
                    else
                    {
                        this.CommandList.Add("");
                    }
                }
            }
        }

        /// <summary>
        /// Commands past the 30th are not written and missing ones are padded with zeroed slots, so
        /// the output size does not depend on the list length; the count field holds
        /// CommandList.Count as it is.
        /// </summary>
        public byte[] ToBytes()
        {
            System.IO.MemoryStream outBuffer = new System.IO.MemoryStream();
            LanraBex.Message.ParseUtility.WriteObject(outBuffer, LanraBex.Entity.DeviceDataParse.ObjectToBytes((Int32)this.Com, FieldType.Int, true));
            LanraBex.Message.ParseUtility.WriteObject(outBuffer, LanraBex.Entity.DeviceDataParse.ObjectToBytes((Int32)m_CommandList.Count, FieldType.Int, true));
            LanraBex.Message.ParseUtility.WriteObject(outBuffer, LanraBex.Entity.DeviceDataParse.ObjectToBytes((Int32)0, FieldType.Int, true));
            LanraBex.Message.ParseUtility.WriteObject(outBuffer, LanraBex.Entity.DeviceDataParse.ObjectToBytes((uint)this.m_TimeOut, FieldType.UInt, true));
            for (int i = 0; i < 30; i++)
            {
                if (this.CommandList.Count > i)
                {
                    // Text that does not parse as hex yields null and is written as an all-zero
                    // slot, length field included; longer commands are cut to 40 bytes and shorter
                    // ones zero-padded.
                    byte[] byteData = StringCommandToBytes(this.CommandList[i]);
                    if (byteData != null)
                    {
                        int cmdLen = byteData.Length;
                        if (cmdLen > 40)
                        {
                            cmdLen = 40;
                        }
                        byte[] sendCmdBuf = new byte[40];
                        System.Array.Copy(byteData, sendCmdBuf, cmdLen);
                        LanraBex.Message.ParseUtility.WriteObject(outBuffer, LanraBex.Entity.DeviceDataParse.ObjectToBytes((Int32)cmdLen, FieldType.Int, true));
                        LanraBex.Message.ParseUtility.WriteObject(outBuffer, sendCmdBuf);
                    }
                    else
                    {
                        byte[] emptyCmdBuf = new byte[40 + 4];
                        LanraBex.Message.ParseUtility.WriteObject(outBuffer, emptyCmdBuf);
                    }
                }
                else
                {
                    byte[] sendCmdBuf = new byte[40 + 4];
                    LanraBex.Message.ParseUtility.WriteObject(outBuffer, sendCmdBuf);
                }
            }

            return outBuffer.ToArray();
        }

        /// <summary>
        /// Spaces are removed and each character pair is parsed as a base-16 byte, so 01 A2 becomes
        /// 0x01, 0xA2. An odd digit count, a non-hex character or a null string throws inside the
        /// try and returns null, while an empty string returns an empty array.
        /// </summary>
        public static byte[] StringCommandToBytes(string cmd)
        {
            try
            {
                List<Byte> byteList = new List<byte>();
                string hex = cmd.Replace(" ", "");
                for (int i = 0; i < hex.Length; i = i + 2)
                {
                    byteList.Add(Convert.ToByte(hex[i].ToString() + hex[i + 1].ToString(), 16));
                }

                return byteList.ToArray();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Produces upper-case hex pairs separated by single spaces, which StringCommandToBytes
        /// parses back; null data, a non-positive length or a length past the array end gives an
        /// empty string.
        /// </summary>
        public static string BytesToStringCommand(byte[] data, int len)
        {
            try
            {
                if (data != null && len > 0)
                {
                    string hex = BitConverter.ToString(data, 0, len).Replace("-", " ");
                    return hex;
                }
            }
            catch
            {
            }
            return "";
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
