/*
 * Holds the table of up to 16 sub-device entries exchanged as one 580-byte block: a 4-byte count
 * followed by sixteen 36-byte slots (4 + 16 × 36 = 580). SetBytes rebuilds the list from the
 * block, and GetBytes writes the current list and zero-fills the unused slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WelneTro.DeviceManagerTool
{
    public class _704SubDeviceInfos : DeviceInfoBase
    {
        List<_704SubDeviceInfo> m_SubDevices = new List<_704SubDeviceInfo>();

        public List<_704SubDeviceInfo> SubDevices
        {
            get
            {
                return m_SubDevices;
            }
        }

        public _704SubDeviceInfos() : base()
        {
            Lenth = 580;
        }

        public override void SetBytes(byte[] data, int offset)
        {
            if (data == null || (data.Length - offset < Lenth))
            {
                return;
            }
            var count = DeviceDataParse.ReadUInt32(data, ref offset);
            // The count is capped at the slot number: a stored 20 reads 16 entries, while a stored
            // 3 reads 3 and ignores the remaining slots.
            if (count > 16)
            {
                count = 16;
            }
            m_SubDevices.Clear();

            _704SubDeviceInfo subDevice;
            for (int i = 0; i < count; i++)
            {
                subDevice = new _704SubDeviceInfo();
                subDevice.SetBytes(data, offset);
                offset += subDevice.Lenth;
                m_SubDevices.Add(subDevice);
            }
        }

        public override byte[] GetBytes()
        {
            List<byte> bytesList = new List<byte>();
            bytesList.AddRange(DeviceDataParse.ObjectToBytes(m_SubDevices.Count, FieldType.Int32, false));
            foreach(var subDevice in m_SubDevices)
            {
                bytesList.AddRange(subDevice.GetBytes());
            }
            // Pads with empty 36-byte slots up to 16; with 16 or more entries nothing is added.
            for(int i= m_SubDevices.Count;i<16;i++)
            {
                bytesList.AddRange(new byte[36]);
            }
            return bytesList.ToArray();
        }
    }
}
