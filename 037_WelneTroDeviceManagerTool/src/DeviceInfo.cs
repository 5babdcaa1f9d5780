/*
 * A composite device record whose byte form is its child records placed one after another in list
 * order. Parsing and serializing both walk the same list, so the child order defines the layout.
 */
using System.Collections.Generic;

namespace WelneTro.DeviceManagerTool
{
    public class DeviceInfo : DeviceInfoBase
    {
        public List<DeviceInfoBase> DeviceInfoList
        {
            get { return m_DeviceInfoList; }
            private set { m_DeviceInfoList = value; }
        }

        private List<DeviceInfoBase> m_DeviceInfoList = new List<DeviceInfoBase>();


        public DeviceInfo()
        {
        }

        public override void SetBytes(byte[] data, int offset)
        {
            // Each child reads at the running offset, which then moves forward by that child's
            // Lenth. For example, children of lengths 4 and 6 starting at offset 2 read at 2 and
            // then 6. An empty list reads nothing.
            for (int i = 0; i < m_DeviceInfoList.Count; ++i)
            {
                m_DeviceInfoList[i].SetBytes(data, offset);
                offset += m_DeviceInfoList[i].Lenth;
            }

        }

        /// <summary>
        /// The result length is the sum of the children's GetBytes lengths, and an empty list gives
        /// an empty array.
        /// </summary>
        public override byte[] GetBytes()
        {
            List<byte> listData = new List<byte>();
            foreach (var item in m_DeviceInfoList)
            {
                listData.AddRange(item.GetBytes());
            }
            return listData.ToArray();
        }
    }
}
