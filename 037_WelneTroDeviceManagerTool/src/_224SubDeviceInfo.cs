/*
 * Holds the sub-device settings named Baudrate through WorkType, a list of cascaded child device
 * ids and an offline timeout, and converts them to and from a binary record whose minimum length
 * is Lenth. The record is seven 32-bit integers, a count, a 32-byte block of up to sixteen 16-bit
 * ids, and the timeout. SetBytes and GetBytes walk the fields in the same order. GetBytes always
 * writes all sixteen id slots and fills unused ones with 65535.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelneTro.DeviceManagerTool
{
    public class _224SubDeviceInfo : DeviceInfoBase
    {   
        #region 属性列表
        /// <summary>
        /// 波特率
        /// </summary>
        public int Baudrate
        {
            get;
            set;
        }
        /// <summary>
        /// 数据位
        /// </summary>
        public int DataBit
        {
            get;
            set;
        }
        /// <summary>
        /// 校验位
        /// </summary>
        public int Parity
        {
            get;
            set;
        }
        /// <summary>
        /// 停止位
        /// </summary>
        public int StopBit
        {
            get;
            set;
        }
        /// <summary>
        /// 流控
        /// </summary>
        public int FlowControlType
        {
            get;
            set;
        }
        /// <summary>
        /// 数据封包
        /// </summary>
        public int IntervalTimeOut
        {
            get;
            set;
        }
        /// <summary>
        /// 工作模式
        /// </summary>
        public int WorkType
        {
            get;
            set;
        }
       
        /// <summary>
        /// 下级设备列表
        /// </summary>
        public List<ushort> CascadeList
        { 
            get; 
            set; 
        }
        /// <summary>
        /// 设备离线超时时间
        /// </summary>
        public int OfflineTimeOut
        {
            get;
            set;
        }

        #endregion



        /// <summary>
        /// 设备信息
        /// </summary>
        public _224SubDeviceInfo()
        {
            // 28 bytes of settings, 4 for the count, 32 for the id block and 4 for the timeout add
            // up to 68.
            Lenth = 68;
            // Starts empty so GetBytes can run on a fresh object, writing a count of 0 and sixteen
            // 65535 fill values.
            CascadeList = new List<ushort>();
        }

        /// <summary>
        /// 通过一个字节数组设置数据
        /// </summary>
        /// <param name="data">数据</param>
        /// <param name="offset">偏移</param>
        public override void SetBytes(byte[] data, int offset)
        {
            // Null or short input leaves every property, including CascadeList, as it was.
            if (data == null || (data.Length - offset) < Lenth)
                return;

            this.Baudrate = DeviceDataParse.ReadInt32(data, ref offset, false);
            this.DataBit = DeviceDataParse.ReadInt32(data, ref offset, false);
            this.Parity = DeviceDataParse.ReadInt32(data, ref offset, false);
            this.StopBit = DeviceDataParse.ReadInt32(data, ref offset,false);
            this.FlowControlType = DeviceDataParse.ReadInt32(data, ref offset, false);
            this.IntervalTimeOut = DeviceDataParse.ReadInt32(data, ref offset, false);
            this.WorkType = DeviceDataParse.ReadInt32(data, ref offset, false);
         
            this.CascadeList = new List<ushort>();
            int count = DeviceDataParse.ReadInt32(data, ref offset, false);
            // The whole 32-byte block is consumed even when fewer ids are used, so OfflineTimeOut
            // is always read from the same position.
            byte[] tags = DeviceDataParse.ReadBytes(data, ref offset, 32);
            if (count > 0)
            {
                // Ids are read from the start of the block with a separate cursor, taking only the
                // first count entries. With count 3, bytes 0 to 5 of the block give three ids and
                // the rest is ignored.
                int offset2 = 0;
                for (int i = 0; i < count; i++)
                {
                    UInt16 devID = DeviceDataParse.ReadUInt16(tags, ref offset2, false);
                    this.CascadeList.Add(devID);
                }
            }
            this.OfflineTimeOut = DeviceDataParse.ReadInt32(data, ref offset, false);
          
        }

        /// <summary>
        /// 获取下发的字节数组
        /// </summary>
        /// <returns></returns>
        public override byte[] GetBytes()
        {
            List<byte> buffer = new List<byte>();

            buffer.AddRange(DeviceDataParse.ObjectToBytes(this.Baudrate, FieldType.Int32, false, 0, 1));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(this.DataBit, FieldType.Int32, false, 0, 1));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(this.Parity, FieldType.Int32, false, 0, 1));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(this.StopBit, FieldType.Int32, false, 0, 1));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(this.FlowControlType, FieldType.Int32, false, 0, 1));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(this.IntervalTimeOut, FieldType.Int32, false, 0, 1));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(this.WorkType, FieldType.Int32, false, 0, 1));
           
            {
                // The count written is the real list length, while the loop pads to sixteen slots
                // so the block is always 32 bytes. A list of two ids gives those two followed by
                // fourteen 65535 values.
                buffer.AddRange(DeviceDataParse.ObjectToBytes(this.CascadeList.Count, FieldType.Int32, false, 0, 1));
                for (int i = 0; i < 16; i++)
                {
                    if (this.CascadeList.Count > i)
                        buffer.AddRange(DeviceDataParse.ObjectToBytes(this.CascadeList[i], FieldType.UInt16, false, 0, 1));
                    else
                        buffer.AddRange(DeviceDataParse.ObjectToBytes((UInt16)65535, FieldType.UInt16, false, 0, 1));
                }
            }
            buffer.AddRange(DeviceDataParse.ObjectToBytes(this.OfflineTimeOut, FieldType.Int32, false, 0, 1));
            return buffer.ToArray();
        }

    }
}
