/*
 * Provides a base device-communication object that holds a connection handle and a device handle
 * and exposes virtual operations. Most of those operations return fixed defaults here (true, 0 or
 * nothing), so real behaviour comes from overrides. Two pieces of working logic are shared.
 * GetDeviceMAC issues a synchronous Modbus read through m_DeviceHandle, so that handle must be set
 * first, and the protected SetBit helper changes one bit inside a register byte array.
 * GetCommandBlockInfoList walks an ordered point list and merges neighbouring points into
 * CommandBlockInfo read blocks, which are plain property holders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanraBex.DeviceAPI;
namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// 设备通讯
    /// </summary>
    public class BaseDeviceCommunication
    {
        /// <summary>
        /// Both handles start as IntPtr.Zero and are only read in this class: the getters return
        /// them as they are and GetDeviceMAC passes m_DeviceHandle to the Modbus call, so whatever
        /// sets them must do so before those calls.
        /// </summary>
        internal IntPtr m_ConnectHandle = IntPtr.Zero;
        internal IntPtr m_DeviceHandle = IntPtr.Zero;
        /// <summary>
        /// 开始初始化
        /// </summary>
        /// <param name="action">初始化结果事件</param>
        public virtual void StartInit(Action<bool> action)
        {

        }

        /// <summary>
        /// 开始采集数据
        /// </summary>
        public virtual bool StartCollectData(int rate)
        {
            return true;
        }
        /// <summary>
        /// 获取连接句柄
        /// </summary>
        /// <returns></returns>
        public virtual IntPtr GetCurrentConnectHandle()
        {
            return this.m_ConnectHandle;
        }
        /// <summary>
        /// 获取设备句柄
        /// </summary>
        /// <returns></returns>
        public virtual IntPtr GetCurrentDeviceHandle()
        {
            return this.m_DeviceHandle;
        }
        /// <summary>
        /// 获取设备MAC地址
        /// </summary>
        /// <returns></returns>
        public virtual byte[] GetDeviceMAC()
        {
            List<byte> macBytes = new List<byte>();
            //获取厂家MAC地址:单字节设备
            ushort startAddress = 100;
            int readCmd = 0x03;
            int modbusFunCode = (int)ModbusFunCode.ReadHoldingRegisters;
            byte[] data = new byte[6];
            int refCount = 0;

            // Reads six bytes starting at register 100, passing 2000 as the last argument;
            // refCount receives a value from the call but is not used afterwards.
            int code = KonNaDAPI.SyncModbusCmd(this.m_DeviceHandle, readCmd, startAddress, modbusFunCode, data,
                data.Length, ref refCount, 2000);

            if (code == (int)KonNaDAPIError.KND_SUCCESS && data != null)
            {
                // Swaps the two bytes of every register, so raw bytes b0..b5 come out as
                // b1,b0,b3,b2,b5,b4, and with a six-byte buffer the inner length check always
                // passes. A failed call skips this loop and yields an empty array.
                for (int i = 0; i < data.Length; i += 2)
                {
                    if (data.Length > (i + 1))
                    {
                        byte[] tempData = new byte[] { data[i + 1], data[i] };
                        macBytes.AddRange(tempData);
                    }
                }
            }
            return macBytes.ToArray();
        }

        /// <summary>
        /// 点位值修改
        /// </summary>
        /// <param name="devicePoint"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public virtual bool SetDevicePoint(DevicePointModel devicePoint, object value)
        {
            return true;
        }
        /// <summary>
        ///  批量修改多个连续地址点的值(仅支持设备IO,所修改的设备点均无数据转换)
        /// </summary>
        /// <param name="startAddress">起始地址</param>
        /// <param name="count">个数</param>
        /// <param name="cmd">功能码</param>
        /// <param name="data">数据</param>
        /// <returns></returns>
        public virtual bool BatchSetDevicePoint(int startAddress,int count, int cmd,byte[] data)
        {
            return true;
        }
        /// <summary>
        /// 释放资源
        /// </summary>
        public virtual void Dispose()
        {

        }
        /// <summary>
        /// 获取子设备地址偏移量
        /// </summary>
        /// <returns></returns>
        public virtual ushort GetSubDeviceAddressOffset()
        {
            return 0;
        }
        /// <summary>
        /// 设置某一指定位的值，然后返回设置后的字节数据
        /// </summary>
        /// <param name="conversionType"></param>
        /// <param name="data"></param>
        /// <param name="bitIndex"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        protected byte[] SetBit(DataConversionType conversionType, byte[] data, int bitIndex, bool value)
        {
            // Locates the byte holding the bit: bitIndex 10 gives index 1 and bit 2 within that
            // byte. When the array is too short for that index, nothing changes and the same array
            // is returned.
            int index = bitIndex / 8;
            if (data.Length > index)
            {
                // Bytes are counted from the end of the array, so for a four-byte array and index
                // 1 the default target is data[2].
                int valueIndex = (data.Length - index - 1);//取第一个字节
                // With NoConver the first four byte positions are swapped within each 16-bit pair
                // (0→1, 1→0, 2→3, 3→2), so the same index 1 lands on data[0] instead; indexes of 4
                // and above keep the count-from-end position.
                if (conversionType == DataConversionType.NoConver)//根据C#底层转换为LT格式
                {
                    if (index == 0)//0， 1， 2， 3
                    {
                        valueIndex = 1;
                    }
                    else if (index == 1)
                    {
                        valueIndex = 0;
                    }
                    else if (index == 2)
                    {
                        valueIndex = 3;
                    }
                    else if (index == 3)
                    {
                        valueIndex = 2;
                    }
                }
                byte tempValue = data[valueIndex];

                int tempBitIndex = bitIndex % 8;//这个是字节中的某位

                // The byte is changed in place, so the caller's array is modified as well as
                // returned.
                if (value)
                {
                    tempValue = (byte)(tempValue | (1 << tempBitIndex));
                }
                else
                {
                    tempValue = (byte)(tempValue & (~(1 << tempBitIndex)));
                }
                data[valueIndex] = tempValue;
            }
            return data;
        }
        /// <summary>
        /// 获取连续块节点类型信息列表
        /// IO设备要求数据转换为LT格式，必须确保每个字节块对应的数据转换方式相同
        /// </summary>
        /// <param name="devicePointRelationInfoList"></param>
        /// <returns></returns>
        internal List<CommandBlockInfo> GetCommandBlockInfoList(int modelId, List<DevicePointModel> devicePointRelationInfoList,int loraType=0)
        {
            List<CommandBlockInfo> subFunCodeAddressInfoList = new List<CommandBlockInfo>();
            // Running state of the block being built: tempCommandBlockAddress and lastFuncCode are
            // its start and read command, curAddressCount its summed register count, tempSumAdress
            // the address right after it, and lastAdreess the address of the last point that went
            // through the boundary check.
            bool blockOpen = false;
            bool commandBreak = false;
            int tempCommandBlockAddress = 0;//起始地址
            int lastFuncCode = 0;
            int curAddressCount = 0;
            int tempSumAdress = 0;
            int lastAdreess = -1;
            DataConversionType dataConversionType = DataConversionType.NoConver;
            bool isAutoUploadData = false;
            foreach (var devicePointRelationInfo in devicePointRelationInfoList)
            {
                //LORA转换器特殊处理
                if (modelId == (int)Model.LoraWuXian)
                {
                    // For the LoRa model, isSkip is set only for points whose DevicePointIndex
                    // falls in the listed ranges (1–7 and 14–46 when loraType is 0; 1–5, 8–13 and
                    // 47 upward otherwise). Only those points go on to be grouped, and all others
                    // are passed over by the continue.
                    bool isSkip = false;
                    if(loraType==0)
                    {
                        if ((devicePointRelationInfo.DevicePointIndex >= 1 && devicePointRelationInfo.DevicePointIndex <= 7) || (devicePointRelationInfo.DevicePointIndex >= 14 && devicePointRelationInfo.DevicePointIndex <= 46))
                        {
                            isSkip = true;
                        }
                    }
                    else
                    {
                        if ((devicePointRelationInfo.DevicePointIndex >= 1 && devicePointRelationInfo.DevicePointIndex <= 5) ||
                                (devicePointRelationInfo.DevicePointIndex >= 8 && devicePointRelationInfo.DevicePointIndex <= 13) ||
                                (devicePointRelationInfo.DevicePointIndex >=47))
                        {
                            isSkip = true;
                        }
                    }
                    if (!isSkip) continue;
                }

                var deviceIo = devicePointRelationInfo;

                // Points that repeat the previous address, and points with the FloatIEEE754_LW
                // display format, are ignored entirely: they neither split a block nor add to its
                // count.
                if (lastAdreess != deviceIo.Address && deviceIo.DevicePointDisplayFormat != (int)DataFormat.FloatIEEE754_LW)//排除同一地址非整形数据的重复
                {
                    // When the open block is auto-upload and so is this point, the boundary checks
                    // are bypassed. The point is then appended regardless of its address, its read
                    // command or the 120 limit, and the conversion type is left unchanged.
                    if (!(isAutoUploadData && deviceIo.IsAutoUploadData))//自动上传数据只能处理紧挨着的一片地址，遇到不紧挨着的不予接收
                    {
                        lastAdreess = deviceIo.Address;
                        if (blockOpen)
                        {
                            // A block is closed when this point does not start exactly at
                            // tempSumAdress, uses a different read command, would push the total
                            // past 120 registers, or differs in auto-upload flag. It is also
                            // closed when the previous point was flagged CommandBreak, or for a
                            // LoRa point with index 13 or below. Example: points at 0 (count 2), 2
                            // (count 1) and 5 (count 1), all with command 3, give the blocks
                            // {start 0, count 3} and {start 5, count 1}.
                            if (!(deviceIo.Address == tempSumAdress && lastFuncCode == deviceIo.ReadCommand && curAddressCount + deviceIo.AddressCount <= 120
                            && isAutoUploadData == deviceIo.IsAutoUploadData) || commandBreak || ((modelId == (int)Model.LoraWuXian) && (devicePointRelationInfo.DevicePointIndex <= 13)))//LORA转换器，遥控或遥调节点不与其他节点并包
                            {
                                CommandBlockInfo addressInfo = new CommandBlockInfo();
                                addressInfo.StartAddress = tempCommandBlockAddress;
                                //数据子功能码,即地址信息
                                addressInfo.ReadCommand = lastFuncCode;
                                addressInfo.AddressCount = curAddressCount;
                                addressInfo.ConversionType = dataConversionType;
                                addressInfo.IsAutoUploadData = isAutoUploadData;
                                subFunCodeAddressInfoList.Add(addressInfo);
                                blockOpen = false;
                                tempCommandBlockAddress = 0;
                                lastFuncCode = 0;
                                curAddressCount = 0;
                                tempSumAdress = 0;
                                dataConversionType = DataConversionType.NoConver;
                                isAutoUploadData = false;
                            }
                        }
                        // The block's conversion type is overwritten by each point that reaches
                        // here, so the stored value is that of the last such point in the block.
                        dataConversionType = devicePointRelationInfo.ConversionType;//同一编组数据转换方式必须相同
                        if (!blockOpen)
                        {
                            blockOpen = true;
                            tempCommandBlockAddress = deviceIo.Address;
                            lastFuncCode = deviceIo.ReadCommand;
                        }
                    }
                    // These updates run for every accepted point, including auto-upload points
                    // that skipped the boundary checks; commandBreak only takes effect when the
                    // next point arrives.
                    tempSumAdress = deviceIo.Address + deviceIo.AddressCount;
                    curAddressCount += deviceIo.AddressCount;
                    isAutoUploadData = deviceIo.IsAutoUploadData;
                    commandBreak = deviceIo.CommandBreak;
                }
            }
            // Emits the block that is still open. An empty input, or one where every point was
            // passed over, leaves lastFuncCode at 0 and returns an empty list, and so does a final
            // block whose read command is 0.
            if (lastFuncCode > 0)
            {
                CommandBlockInfo addressInfo = new CommandBlockInfo();
                addressInfo.StartAddress = tempCommandBlockAddress;
                //数据子功能码,即地址信息
                addressInfo.ReadCommand = lastFuncCode;
                addressInfo.AddressCount = curAddressCount;
                addressInfo.ConversionType = dataConversionType;
                addressInfo.IsAutoUploadData = isAutoUploadData;
                subFunCodeAddressInfoList.Add(addressInfo);
            }
            return subFunCodeAddressInfoList;
        }
    }
    /// <summary>
    /// 通讯节点连续命令(命令正确性须保证)信息
    /// </summary>
    class CommandBlockInfo
    {
        /// <summary>
        /// 数据子功能码,即地址信息
        /// </summary>
        private int m_ReadCommand = 0;
        /// <summary>
        /// StartAddress, AddressCount and ConversionType are filled from the block state in
        /// GetCommandBlockInfoList, where AddressCount is the summed AddressCount of the merged
        /// points.
        /// </summary>
        private int m_StartAddress = 0;
        private int m_AddressCount = 0;
        private DataConversionType m_ConversionType = DataConversionType.NoConver;
        /// <summary>
        /// 是否是自动上传数据
        /// </summary>
        private bool m_IsAutoUploadData = false;
        private bool m_IsFirst = true;
        public int ReadCommand
        {
            get { return m_ReadCommand; }
            set { this.m_ReadCommand = value; }
        }
        public int StartAddress
        {
            get { return m_StartAddress; }
            set { this.m_StartAddress = value; }
        }
        public int AddressCount
        {
            get { return m_AddressCount; }
            set { this.m_AddressCount = value; }
        }
        public DataConversionType ConversionType
        {
            get { return m_ConversionType; }
            set { this.m_ConversionType = value; }
        }
        /// <summary>
        /// 是否是自动上传数据
        /// </summary>
        public bool IsAutoUploadData
        {
            get { return this.m_IsAutoUploadData; }
            set { this.m_IsAutoUploadData = value; }
        }
        /// <summary>
        /// 这是V2版判断代码,用来排除前后不紧挨着的情况
        /// </summary>
        public bool IsFirst
        {
            get { return this.m_IsFirst; }
            set { this.m_IsFirst = value; }
        }
    }
}
