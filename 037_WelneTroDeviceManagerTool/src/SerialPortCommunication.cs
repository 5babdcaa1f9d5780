using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using LanraBex.DeviceAPI;
using WelneTro.Utility.MultiLanguage;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// 串口设备通讯类：打开设备所在的串口，按设备的波特率等参数设置连接，以485地址创建设备句柄，
    /// 之后采集、写点与网络设备（NetWorkClientCommunication）相同，都走 Modbus 命令
    /// </summary>
    public class SerialPortCommunication : BaseDeviceCommunication
    {
        /// <summary>
        /// 存储所有的事件，防止GC错误
        /// </summary>
        private static List<Delegate> m_DelegateList = new List<Delegate>();
        /// <summary>
        /// 是否在关闭中...
        /// </summary>
        private bool m_IsDisposed = false;
        /// <summary>
        /// 设备配置信息
        /// </summary>
        private SerialPortDevice m_Device = null;
        /// <summary>
        /// 关系点配置信息
        /// </summary>
        private List<CommandBlockInfo> m_CommandBlockInfoList = new List<CommandBlockInfo>();
        /// <summary>
        /// 优化位地址读写时的数据与配置锁
        /// </summary>
        private readonly object m_DevicePointRelationInfoListLock = new object();
        /// <summary>
        /// 位地址的数据集合
        /// </summary>
        private Dictionary<int, byte[]> m_BitAddressData = new Dictionary<int, byte[]>();
        /// <summary>
        /// 位地址对象锁
        /// </summary>
        private readonly object m_BitAddressDataLock = new object();
        /// <summary>
        /// 连接句柄的互斥锁
        /// </summary>
        private readonly object m_ConnectHandleLock = new object();
        /// <summary>
        /// 串口数据变化事件
        /// </summary>
        private FN_lpOnKndTransferDataNotify m_KndTransferDataNotify;

        public SerialPortCommunication(SerialPortDevice device)
        {
            m_Device = device;
            m_KndTransferDataNotify = OnKndTransferDataNotify;
            // Kept in a static list so the native library's callback stays reachable.
            m_DelegateList.Add(m_KndTransferDataNotify);
        }

        private void OnKndTransferDataNotify(IntPtr hEventDevice, IntPtr hEventConnect, int nTransferMode, int nTransferBytes, IntPtr pTransferData, IntPtr pParam)
        {
            if (KonNaDAPI.KanNaDHandleIsTrue(hEventConnect))
            {
                if (pTransferData != IntPtr.Zero && nTransferBytes > 0)
                {
                    try
                    {
                        byte[] buff = new byte[nTransferBytes];
                        Marshal.Copy(pTransferData, buff, 0, nTransferBytes);
                        string content = "";
                        if (nTransferMode == 1)
                        {
                            content = MultiLanguageHelper.GetMultiLanguage("Common.ReceiveData");
                        }
                        else
                        {
                            content = MultiLanguageHelper.GetMultiLanguage("Common.SendData");
                        }
                        content += BitConverter.ToString(buff, 0, buff.Length).Replace('-', ' ');
                        MainWindow.OutputMsg(content);
                    }
                    catch
                    { }
                }
            }
        }

        /// <summary>
        /// 打开串口并创建设备句柄，成功返回true；失败时已打开的句柄都关闭
        /// </summary>
        private bool Init()
        {
            if (m_Device == null)
            {
                return false;
            }
            IntPtr connectHandle = KonNaDAPI.CreateSerialPortConnect(m_Device.Com, 10);
            if (!KonNaDAPI.KanNaDHandleIsTrue(connectHandle))
            {
                TestHelper.OutputMsg(string.Format("打开串口{0}失败!", m_Device.Com), true);
                return false;
            }
            // Same option text as the other serial paths of the tool: baud rate, parity letter (the
            // first of its name, as SearchSerialPortDevice sends it), data bits and stop bits of the
            // device as found by the search.
            string parity = SerialPortCommonManager.Single.GetParityString(Convert.ToInt32(m_Device.Parity));
            int ret = KonNaDAPI.SetConnectOptW(connectHandle, string.Format("S:{0},{1},{2},{3}", m_Device.Baudrate,
                parity == "" ? "N" : parity.Substring(0, 1), m_Device.DataBit, m_Device.StopBit));
            if (ret != 0)
            {
                TestHelper.OutputMsg(string.Format("设置串口{0}参数失败，结果码：{1}", m_Device.Com, ret), true);
                KonNaDAPI.CloseKndHandle(connectHandle);
                return false;
            }
            IntPtr deviceHandle = KonNaDAPI.CreateSerialPortDevice(m_Device.ModelId, m_Device.Address485, connectHandle);
            if (!KonNaDAPI.KanNaDHandleIsTrue(deviceHandle))
            {
                TestHelper.OutputMsg(string.Format("创建串口设备句柄失败，型号：{0} 地址：{1}", m_Device.ModelId, m_Device.Address485), true);
                KonNaDAPI.CloseKndHandle(connectHandle);
                return false;
            }
            ret = KonNaDAPI.BindDeviceAndConnect(deviceHandle, connectHandle, 1);
            if (ret != 0)
            {
                TestHelper.OutputMsg(string.Format("绑定串口设备失败，结果码：{0}", ret), true);
                KonNaDAPI.CloseKndHandle(deviceHandle);
                KonNaDAPI.CloseKndHandle(connectHandle);
                return false;
            }
            lock (m_ConnectHandleLock)
            {
                m_ConnectHandle = connectHandle;
                m_DeviceHandle = deviceHandle;
            }
            //绑定设置监听配置数据事件回调函数
            int th = KonNaDAPI.KND_GetCurrentThread(-1);
            KonNaDAPI.SetTransferDataNotify(m_DeviceHandle, m_KndTransferDataNotify, 3, IntPtr.Zero, th);
            return true;
        }

        /// <summary>
        /// 启动串口设备的通讯初始化；结果在线程池线程上回调
        /// </summary>
        public override void StartInit(Action<bool> action)
        {
            ThreadPool.QueueUserWorkItem((obj) =>
            {
                bool result = false;
                try
                {
                    // A second StartInit (the callers retry once) first releases what the failed
                    // attempt may have left open.
                    CloseHandles();
                    if (!m_IsDisposed)
                    {
                        result = Init();
                    }
                }
                catch (Exception ex)
                {
                    TestHelper.OutputMsg("初始化串口设备通讯出错：" + ex.Message, true);
                    result = false;
                }
                if (action != null)
                {
                    action(result);
                }
            });
        }

        /// <summary>
        /// 采集一次数据：按点表编组读寄存器，结果写入各点；读到任一组数据返回true，之后按 rate 毫秒等待
        /// </summary>
        public override bool StartCollectData(int rate)
        {
            bool result = false;
            if (m_Device != null)
            {
                uint timeout = 2000;
                // Blocks are rebuilt from the point list on every poll; LoRa converters pass their
                // type so GetCommandBlockInfoList keeps only that type's points.
                m_CommandBlockInfoList = GetCommandBlockInfoList(m_Device.ModelId, m_Device.DevicePointList, m_Device.LoraType);

                if (!m_IsDisposed)
                {
                    if (m_CommandBlockInfoList != null && m_CommandBlockInfoList.Count() > 0)
                    {
                        try
                        {
                            #region 采集数据

                            List<KeyValuePair<CommandBlockInfo, byte[]>> blockValueList = new List<KeyValuePair<CommandBlockInfo, byte[]>>();
                            foreach (CommandBlockInfo blockInfo in m_CommandBlockInfoList)
                            {
                                if (blockInfo.ReadCommand != 0)
                                {
                                    int readCount = 0;
                                    int StartAddress = blockInfo.StartAddress;
                                    int AddressCount = blockInfo.AddressCount;
                                    if (StartAddress > 10000)
                                    {
                                        StartAddress %= 10000;
                                    }

                                    byte[] readBuffer = new byte[AddressCount * 2];
                                    int initResult = 0;
                                    lock (m_ConnectHandleLock)
                                    {
                                        initResult = KonNaDAPI.SyncModbusCmd(m_DeviceHandle, blockInfo.ReadCommand,
                                                                                      StartAddress,
                                                                                      AddressCount,
                                                                                      readBuffer, readBuffer.Length,
                                                                                      ref readCount, timeout);
                                    }

                                    if (initResult == 0)
                                    {
                                        result = true;
                                        // Commands 1 and 2 return packed bits, expanded to one
                                        // two-byte value per address as for network devices.
                                        if ((blockInfo.ReadCommand == 1 || blockInfo.ReadCommand == 2) && readCount < readBuffer.Length)
                                        {
                                            List<byte> readBufferList = new List<byte>();
                                            string bitString = "";
                                            if (blockInfo.ConversionType == DataConversionType.LowHigh || blockInfo.ConversionType == DataConversionType.HighLow)
                                            {
                                                Array.Reverse(readBuffer, 0, readCount);
                                            }
                                            for (int i = 0; i < readCount; i++)
                                            {
                                                bitString += Convert.ToString(readBuffer[i], 2).PadLeft(8, '0');
                                            }
                                            for (int i = 0; i < AddressCount; i++)
                                            {
                                                UInt16 value = 0;
                                                if (bitString.Length > i)
                                                {
                                                    value = Convert.ToUInt16(bitString[bitString.Length - 1 - i].ToString());
                                                }
                                                byte[] bitTemp = BitConverter.GetBytes(value);
                                                Array.Reverse(bitTemp);
                                                readBufferList.AddRange(bitTemp);
                                            }
                                            blockValueList.Add(new KeyValuePair<CommandBlockInfo, byte[]>(blockInfo, readBufferList.ToArray()));
                                        }
                                        else
                                        {
                                            blockValueList.Add(new KeyValuePair<CommandBlockInfo, byte[]>(blockInfo, readBuffer));
                                        }
                                    }
                                    else
                                    {
                                        TestHelper.OutputMsg(string.Format("串口读取寄存器数据失败，错误码：{0} 命令：{1} 起始地址：{2} 地址个数：{3}", initResult.ToString("X"), blockInfo.ReadCommand, StartAddress, AddressCount));
                                    }
                                }
                            }
                            #endregion

                            #region 解析数据

                            lock (m_DevicePointRelationInfoListLock)
                            {
                                Dictionary<int, byte[]> bitRegisterAddressList = new Dictionary<int, byte[]>();

                                foreach (var pointInfo in m_Device.DevicePointList)
                                {
                                    byte[] pointDataBuffer = null;

                                    foreach (KeyValuePair<CommandBlockInfo, byte[]> blockInfo in blockValueList)
                                    {
                                        if (pointInfo.ReadCommand == blockInfo.Key.ReadCommand
                                            && pointInfo.Address >= blockInfo.Key.StartAddress
                                            && pointInfo.Address + pointInfo.AddressCount <= blockInfo.Key.StartAddress + blockInfo.Key.AddressCount)
                                        {
                                            if (pointInfo.Bit > 0
                                                && bitRegisterAddressList.ContainsKey(pointInfo.Address))
                                            {
                                                byte[] blockTempList = bitRegisterAddressList[pointInfo.Address];
                                                pointDataBuffer = new byte[blockTempList.Length];
                                                Array.Copy(blockTempList, pointDataBuffer, pointDataBuffer.Length);
                                            }
                                            else
                                            {
                                                int index = (pointInfo.Address - blockInfo.Key.StartAddress) * 2;
                                                int length = pointInfo.AddressCount * 2;
                                                if (blockInfo.Value.Length < (index + length))
                                                {
                                                    break;
                                                }

                                                pointDataBuffer = new byte[length];
                                                Array.Copy(blockInfo.Value, index, pointDataBuffer, 0, pointDataBuffer.Length);

                                                if (pointInfo.Bit > 0)
                                                {
                                                    byte[] blockTemp = new byte[pointDataBuffer.Length];
                                                    Array.Copy(pointDataBuffer, blockTemp, blockTemp.Length);
                                                    bitRegisterAddressList.Add(pointInfo.Address, blockTemp);

                                                    // Cached for SetDevicePoint, so a bit write keeps
                                                    // the register's other bits.
                                                    lock (m_BitAddressDataLock)
                                                    {
                                                        m_BitAddressData[pointInfo.Address] = blockTemp;
                                                    }
                                                }
                                            }

                                            break;
                                        }
                                    }

                                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        if (pointDataBuffer != null)//数据都不为空，则解析数据
                                        {
                                            pointInfo.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(51, 51, 51));
                                            if (pointInfo.ConversionType == DataConversionType.LowHigh)
                                            {
                                                for (int i = 0; i < pointInfo.AddressCount; i++)
                                                {
                                                    Array.Reverse(pointDataBuffer, i * 2, 2);
                                                }
                                            }
                                            else if (pointInfo.ConversionType == DataConversionType.HighLow)
                                            {
                                                Array.Reverse(pointDataBuffer, 0, pointInfo.AddressCount * 2);
                                            }
                                            else if (pointInfo.ConversionType == DataConversionType.ReverseSequence && pointInfo.Bit > 0)
                                            {
                                                for (int i = 0; i < pointInfo.AddressCount; i++)
                                                {
                                                    Array.Reverse(pointDataBuffer, i * 2, 2);
                                                }
                                            }

                                            int Index = 0;
                                            object pointValue = DeviceDataParse.BytesToObject(pointDataBuffer, pointInfo.AddressCount * 2, ref Index, pointInfo.DevicePointType, false, pointInfo.Ratio);
                                            if (pointValue != null)
                                            {
                                                if (pointInfo.Bit > 0)
                                                {
                                                    try
                                                    {
                                                        string bitResult = Convert.ToString(Convert.ToUInt32(pointValue.ToString()), 2).PadLeft(32, '0');
                                                        if (bitResult.Length >= pointInfo.Bit)
                                                        {
                                                            pointInfo.DevicePointValue = Convert.ToInt32(bitResult[bitResult.Length - pointInfo.Bit].ToString()).ToString();
                                                        }
                                                    }
                                                    catch
                                                    { }
                                                }
                                                else
                                                {
                                                    if ((pointInfo.DevicePointType == FieldType.Real || pointInfo.DevicePointType == FieldType.Double) && pointInfo.Accuracy > 0)
                                                    {
                                                        string format = "0.".PadRight(pointInfo.Accuracy + 2, '#');
                                                        if (pointValue is float)
                                                        {
                                                            pointInfo.DevicePointValue = ((float)pointValue).ToString(format);
                                                        }
                                                        else if (pointValue is Double)
                                                        {
                                                            pointInfo.DevicePointValue = ((double)pointValue).ToString(format);
                                                        }
                                                        else
                                                        {
                                                            pointInfo.DevicePointValue = pointValue.ToString();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        pointInfo.DevicePointValue = pointValue.ToString();
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            pointInfo.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
                                        }
                                    }));
                                }
                            }
                            #endregion
                        }
                        catch (Exception e)
                        {
                            TestHelper.OutputMsg("采集数据出错，原因：" + e.Message);
                        }
                    }

                    Thread.Sleep(rate);
                }
            }

            return result;
        }

        private void CloseHandles()
        {
            lock (m_ConnectHandleLock)
            {
                if (KonNaDAPI.KanNaDHandleIsTrue(m_DeviceHandle))
                {
                    KonNaDAPI.CloseKndHandle(m_DeviceHandle);
                }
                m_DeviceHandle = IntPtr.Zero;
                if (KonNaDAPI.KanNaDHandleIsTrue(m_ConnectHandle))
                {
                    KonNaDAPI.CloseKndHandle(m_ConnectHandle);
                }
                m_ConnectHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// 释放资源：关闭设备句柄与串口，串口随即可被其它搜索或通讯使用
        /// </summary>
        public override void Dispose()
        {
            m_IsDisposed = true;
            CloseHandles();
        }

        /// <summary>
        /// 设置设备点（写寄存器或线圈），规则与网络设备相同
        /// </summary>
        public override bool SetDevicePoint(DevicePointModel info, object value)
        {
            if (value == null)
            {
                return false;
            }

            bool result = false;
            if (info != null && (info.WriteMultipleCommand > 0 || info.WriteSingleCommand > 0))
            {
                DevicePointConfigInfo pointConfigInfo = DevicePointConfigManager.Single.GetDevicePointConfigInfo(info.ModelId);
                if (pointConfigInfo != null)
                {
                    byte[] data = null;
                    int count = 0;
                    int StartAddress = info.Address;
                    if (StartAddress > 10000)
                    {
                        StartAddress %= 10000;
                    }

                    if (info.Bit > 0)
                    {
                        #region 位操作
                        try
                        {
                            byte[] bitData = null;
                            lock (m_BitAddressDataLock)
                            {
                                if (!m_BitAddressData.TryGetValue(info.Address, out bitData))
                                {
                                    bitData = new byte[info.AddressCount * 2];
                                    int bitResult = 0;
                                    int readResult;
                                    lock (m_ConnectHandleLock)
                                    {
                                        readResult = KonNaDAPI.SyncModbusCmd(m_DeviceHandle, info.ReadCommand, StartAddress, info.AddressCount,
                                            bitData, bitData.Length, ref bitResult, 1000);
                                    }
                                    if (readResult != 0)
                                    {
                                        bitData = null;
                                    }
                                }
                            }

                            if (bitData != null)
                            {
                                data = SetBit(info.ConversionType, bitData, info.Bit - 1, Convert.ToBoolean(Convert.ToInt32(value.ToString())));
                            }
                        }
                        catch
                        { }
                        #endregion
                    }
                    else
                    {
                        data = DeviceDataParse.ObjectToBytes(value, info.DevicePointType, false, info.AddressCount * 2, info.Ratio);
                    }

                    if (data == null)
                    {
                        return result;
                    }

                    #region 转换数据
                    if (data.Length > 1 && info.Bit == 0)
                    {
                        if (info.ConversionType == DataConversionType.LowHigh)//低高位
                        {
                            for (int i = 0; i + 1 < data.Length; i += 2)
                            {
                                Array.Reverse(data, i, 2);
                            }
                        }
                        else if (info.ConversionType == DataConversionType.HighLow)
                        {
                            Array.Reverse(data);
                        }
                    }

                    byte[] writeBuffer = new byte[info.AddressCount * 2];
                    if (data.Length >= writeBuffer.Length)
                    {
                        Array.Copy(data, writeBuffer, writeBuffer.Length);
                    }
                    else
                    {
                        Array.Copy(data, writeBuffer, data.Length);
                        if (info.DevicePointType == FieldType.Int && writeBuffer.Length > 1 && info.Bit == 0)
                        {
                            if (info.ConversionType == DataConversionType.LowHigh)//低高位
                            {
                                for (int i = 0; i + 1 < writeBuffer.Length; i += 2)
                                {
                                    Array.Reverse(writeBuffer, i, 2);
                                }
                            }
                            else if (info.ConversionType == DataConversionType.HighLow)
                            {
                                Array.Reverse(writeBuffer);
                            }
                        }
                    }
                    #endregion

                    UInt32 timeout = 1000;
                    TestHelper.OutputMsg("开始写寄存器!");
                    lock (m_ConnectHandleLock)
                    {
                        int writeResult = 0;
                        if (info.IsWriteProtection
                            && pointConfigInfo.WriteProtectionAddress > 0
                            && pointConfigInfo.WriteProtectionAddressCount > 0
                            && pointConfigInfo.WriteProtectionCommand > 0
                            && pointConfigInfo.WriteProtectionData != null)
                        {
                            byte[] protectionData = new byte[pointConfigInfo.WriteProtectionData.Length];
                            Array.Copy(pointConfigInfo.WriteProtectionData, protectionData, protectionData.Length);
                            writeResult = KonNaDAPI.SyncModbusCmd(m_DeviceHandle,
                                pointConfigInfo.WriteProtectionCommand,
                                pointConfigInfo.WriteProtectionAddress,
                                pointConfigInfo.WriteProtectionAddressCount,
                                protectionData, protectionData.Length,
                                ref count, timeout * 2);
                        }

                        if (info.WriteMultipleCommand == 15 || info.WriteSingleCommand == 5)
                        {
                            byte value1 = 0;
                            if (byte.TryParse(value.ToString(), out value1))
                            {
                                if (info.WriteSingleCommand == 5)
                                {
                                    writeBuffer = new byte[] { value1 };
                                    writeResult = KonNaDAPI.SyncModbusCmd(m_DeviceHandle, info.WriteSingleCommand, StartAddress, info.AddressCount, writeBuffer, writeBuffer.Length, ref count, timeout * 2);
                                }
                                else
                                {
                                    value1 = (byte)(0 - value1);
                                    writeBuffer = new byte[] { value1 };
                                    writeResult = KonNaDAPI.SyncModbusCmd(m_DeviceHandle, info.WriteMultipleCommand, StartAddress, info.AddressCount, writeBuffer, writeBuffer.Length, ref count, timeout * 2);
                                }
                            }
                        }
                        else
                        {
                            writeResult = KonNaDAPI.SyncModbusCmd(m_DeviceHandle, info.WriteMultipleCommand, StartAddress, info.AddressCount, writeBuffer, writeBuffer.Length, ref count, timeout * 2);
                        }

                        TestHelper.OutputMsg("开始写寄存器结果：" + writeResult.ToString("X"));
                        if (writeResult == 0)
                        {
                            info.DevicePointValue = value.ToString();
                            result = true;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 批量设备点值
        /// </summary>
        public override bool BatchSetDevicePoint(int startAddress, int count, int cmd, byte[] data)
        {
            int readCount = 0;
            int callResult = 0;
            lock (m_ConnectHandleLock)
            {
                callResult = KonNaDAPI.SyncModbusCmd(m_DeviceHandle, cmd, startAddress, count, data, data.Length, ref readCount, 3000);
            }
            return callResult == 0;
        }
    }
}
