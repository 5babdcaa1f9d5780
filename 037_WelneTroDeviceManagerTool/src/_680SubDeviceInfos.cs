/*
 * Represents the device's table of 16 sub-device slots as a 640-byte block. It decodes the block
 * into a list of the used slots and encodes the list back, padding with empty records. Each slot
 * is a 40-byte _680SubDeviceInfo, and a slot whose ModelID is 65535 counts as empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LanraBex.Entity;


namespace WelneTro.DeviceManagerTool
{
    public class _680SubDeviceInfos : DeviceInfoBase
    {
        public List<_680SubDeviceInfo> SubDevices
        {
            get
            {
                return m_SubDevices;
            }
            private set
            {
                m_SubDevices = value;
            }
        }
        private List<_680SubDeviceInfo> m_SubDevices = new List<_680SubDeviceInfo>();

        public _680SubDeviceInfos()
        {
            Lenth = 640;
        }

        public override void SetBytes(byte[] data, int offset)
        {
            // A buffer that is too short leaves the current list untouched rather than cleared.
            if (data == null || data.Length - offset < Lenth)
            {
                return;
            }

            UInt32 maxSubCount = 16;
            m_SubDevices.Clear();
            _680SubDeviceInfo subInfo;
            for (int i = 0; i < maxSubCount; i++)
            {
                subInfo = new _680SubDeviceInfo();
                subInfo.SetBytes(data, offset);
                // The offset moves by 40 for every slot, whether it is empty or not.
                offset += subInfo.Lenth;
                if (subInfo.ModelID != UInt16.MaxValue)
                {
                    m_SubDevices.Add(subInfo);
                }
            }
        }

        public override byte[] GetBytes()
        {
            List<byte> bytes = new List<byte>();
            foreach (var subInfo in m_SubDevices)
            {
                bytes.AddRange(subInfo.GetBytes());
            }

            _680SubDeviceInfo emptySubInfo;
            // Used entries come first and default records fill the rest, so empty slots between
            // used ones end up packed; three devices give 3 real blocks plus 13 empty ones, 640
            // bytes in all.
            for (int i = m_SubDevices.Count; i < 16; i++)
            {
                emptySubInfo = new _680SubDeviceInfo();
                bytes.AddRange(emptySubInfo.GetBytes());
            }

            return bytes.ToArray();
        }
    }
}
