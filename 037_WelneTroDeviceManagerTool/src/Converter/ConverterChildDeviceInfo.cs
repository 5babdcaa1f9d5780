/*
 * Holds one child device's settings as bindable properties and packs them into a byte record for
 * the device protocol. Each setter stores the value and raises PropertyChanged with the property
 * name, so bound views refresh. ToBytes writes Id, DeviceType, Address and Channel, then appends a
 * CRC16AC checksum of those bytes. FromBytes reads the fields back in the same order from a shared
 * buffer and advances offset, so records can be read one after another. Index is not part of the
 * record.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using WelneTro.Communication.CheckCodeAlgorithm;
using WelneTro.DataSerialization;
using System.Net.NetworkInformation;

namespace WelneTro.DeviceManagerTool.Converter
{
    public class ConverterChildDeviceInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises nothing when no handler is attached.
        /// </summary>
        void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        int m_Index;
        public int Index
        {
            get
            {
                return m_Index;
            }
            set
            {
                m_Index = value;
                OnPropertyChanged("Index");
            }
        }

        int m_Id;
        public int Id
        {
            get
            {
                return m_Id;
            }
            set
            {
                m_Id = value;
                OnPropertyChanged("Id");
            }
        }

        /// <summary>
        /// DeviceType starts at -1 and Channel at 1 until assigned or read by FromBytes.
        /// </summary>
        int m_DeviceType = -1;
        public int DeviceType
        {
            get
            {
                return m_DeviceType;
            }
            set
            {
                m_DeviceType = value;
                OnPropertyChanged("DeviceType");
            }
        }

        int m_Address;
        public int Address
        {
            get
            {
                return m_Address;
            }
            set
            {
                m_Address = value;
                OnPropertyChanged("Address");
            }
        }

        int m_Channel = 1;
        public int Channel
        {
            get
            {
                return m_Channel;
            }
            set
            {
                m_Channel = value;
                OnPropertyChanged("Channel");
            }
        }

        public byte[] ToBytes()
        {
            MemoryStream ms = new MemoryStream();
            BaseParseUtility.WriteObject(ms, Id);
            BaseParseUtility.WriteObject(ms, DeviceType);
            // Address and Channel each take one byte, and the cast keeps only the low eight bits,
            // so an Address of 300 is written as 44.
            ms.WriteByte((byte)Address);
            ms.WriteByte((byte)Channel);
            // The checksum covers only the bytes written so far, so it must be taken before the
            // CRC itself is appended.
            ushort crc = CheckCodeAlgorithmHelper.CRC16AC(ms.ToArray());
            BaseParseUtility.WriteObject(ms, crc);
            byte[] data = ms.ToArray();
            ms.Dispose();
            return data;
        }

        public void FromBytes(byte[] data, ref int offset)
        {
            this.Id = BaseParseUtility.ReadInt32(data, ref offset);
            this.DeviceType = BaseParseUtility.ReadInt32(data, ref offset);
            this.Address = BaseParseUtility.ReadByte(data, ref offset);
            this.Channel = BaseParseUtility.ReadByte(data, ref offset);
            // The trailing CRC is read so that offset ends past this record, ready for the next
            // one.
            ushort crc = BaseParseUtility.ReadUInt16(data, ref offset);
        }
    }
}
