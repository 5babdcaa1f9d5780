/*
 * Keeps the registry of registered DTU devices, keyed by serial number, each with its device info
 * and current connection handler. The singleton's constructor starts a background loop that wakes
 * every 5 seconds. The loop sends a 0xff83 packet with the current time to each device whose last
 * one is unsent or 30 minutes old, then closes any connection idle for more than 60 seconds.
 * Handlers add devices on registration and remove them on close. Each dictionary has its own lock,
 * and the loop copies entries out before sending or closing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LanraBex.GPRSDTUService.DTUCommunication;
using WelneTro;
using System.Threading;

namespace LanraBex.GPRSDTUService.Processing
{
    /// <summary>
    /// 设备管理器
    /// </summary>
    public class DTUDeviceManager
    {
        /// <summary>
        /// Created on the first access to Single, which also starts the background loop.
        /// </summary>
        private static DTUDeviceManager s_Single;
        /// <summary>
        /// 设备管理器对象
        /// </summary>
        public static DTUDeviceManager Single
        {
            get 
            {
                if (s_Single == null)
                {
                    s_Single = new DTUDeviceManager();
                }
                return s_Single;
            }
        }
        /// <summary>
        /// DTU设备列表
        /// </summary>
        private Dictionary<ulong, KeyValuePair<GPRSDTUDeviceInfo, DTUClientHandler>> m_GPRSDTUDeviceList = new Dictionary<ulong,KeyValuePair<GPRSDTUDeviceInfo,DTUClientHandler>>();
        /// <summary>
        /// 设备列表锁
        /// </summary>
        private readonly object m_GPRSDTUDeviceListLock = new object();
        /// <summary>
        /// 心跳包数据
        /// </summary>
        private Dictionary<ulong,int> m_DeviceTimingList = new Dictionary<ulong, int>();
        /// <summary>
        /// 心跳包数据锁
        /// </summary>
        private readonly object m_DeviceTimingListLock = new object();
        private DTUDeviceManager()
        {
            // A background thread, so it does not keep the process alive; it has no other exit.
            new Thread(() =>
                {
                    while (true)
                    {
                        //发送远程控制
                        List<ulong> timing = new List<ulong>();
                        // Keys are copied under the lock and packets are sent after it is
                        // released, so slow sends do not block AddDTUDevice or RemoveDTUDevice.
                        lock (m_DeviceTimingListLock)
                        {
                            foreach (var keyvalue in m_DeviceTimingList)
                            {
                                // AddDTUDevice sets 0 for a newly registered device, so it is sent
                                // to at once. Otherwise 30*60*1000 = 1800000 ms must have passed
                                // since the last send.
                                if (keyvalue.Value == 0 ||Math.Abs(Environment.TickCount - keyvalue.Value)>=30*60*1000)
                                {
                                    timing.Add(keyvalue.Key);
                                }
                            }
                        }
                        if (timing.Count > 0)
                        {
                            foreach (var keyvalue in timing)
                            {
                                var deviceInfo = GetGPRSDTUDeviceInfo(keyvalue);
                                // A device removed after the snapshot yields the default pair with
                                // null members and is skipped.
                                if (deviceInfo.Key != null && deviceInfo.Value!=null)
                                {
                                    DTUMessageBag bag=new DTUMessageBag(0xff83);
                                    bag.MessageBagHead.DeviceNumber = keyvalue;
                                    bag.MessageData.Add(DateTime.Now);
                                   deviceInfo.Value.Communicator.SendMessageBag(bag);
                                    lock (m_DeviceTimingListLock)
                                    {
                                        // Refreshed only if the device is still listed, so an
                                        // entry removed during the send stays removed.
                                        if (m_DeviceTimingList.ContainsKey(keyvalue))
                                        {
                                            m_DeviceTimingList[keyvalue] = Environment.TickCount;
                                        }
                                    }
                                }
                            }
                        }

                        //超时关系远程控制
                        List<KeyValuePair<ulong, DTUClientHandler>> removeHandler = new List<KeyValuePair<ulong, DTUClientHandler>>();
                        lock (m_GPRSDTUDeviceListLock)
                        {
                            foreach (var keyvalue in m_GPRSDTUDeviceList)
                            {
                                var value = keyvalue.Value;
                                if (value.Value != null)
                                {
                                    // Example: ActiveLastTime 10000 and TickCount 75000 give
                                    // 65000, which is over 60000, so the link is closed. With the
                                    // 5 s sleep, a silent device is caught about 60 to 65 s after
                                    // its last packet, plus the time the loop itself takes.
                                    if (Math.Abs(Environment.TickCount - keyvalue.Value.Value.ActiveLastTime) > 60000)
                                    {
                                        removeHandler.Add(new KeyValuePair<ulong, DTUClientHandler>(keyvalue.Key, keyvalue.Value.Value));
                                    }
                                }
                            }
                        }
                        if (removeHandler.Count > 0)
                        {
                            //超时关闭
                            foreach (var item in removeHandler)
                            {
                                // Connections are closed outside the list lock, and this loop
                                // removes no registry entries itself.
                                if (item.Value.TcpClient != null)
                                {
                                    TestHelper.OutputMsg(string.Format("接收心跳包超时，IP：{0} 端口：{1} 设备序列号：{2}", item.Value.TcpClient.IPAddress, item.Value.TcpClient.Port, item.Key), true);
                                    item.Value.TcpClient.Close();
                                }
                            }
                            removeHandler.Clear();
                        }

                        Thread.Sleep(5000);
                    }
                }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 添加设备连接
        /// </summary>
        /// <param name="info"></param>
        /// <param name="handler"></param>
        public void AddDTUDevice(GPRSDTUDeviceInfo info, DTUClientHandler handler)
        {
            // A null info is ignored, and neither dictionary changes.
            if (info != null)
            {
                lock (m_GPRSDTUDeviceListLock)
                {
                    // On reconnection the new client is stored first, then the old one is closed.
                    // Its close callback then finds a newer link: it neither removes the new entry
                    // (the hash codes differ) nor closes the device's virtual COM client.
                    KeyValuePair<GPRSDTUDeviceInfo, DTUClientHandler> oldHandler;
                    bool exists = m_GPRSDTUDeviceList.TryGetValue(info.DeviceSerialNumber, out oldHandler);
                    // Overwrites any entry for the serial, so at most one handler per device stays
                    // listed.
                    m_GPRSDTUDeviceList[info.DeviceSerialNumber] = new KeyValuePair<GPRSDTUDeviceInfo, DTUClientHandler>(info, handler);
                    if (exists)
                    {
                        oldHandler.Value.TcpClient.Close();
                        
                        TestHelper.OutputMsg("设备连接已存在，序列号：" +ConvertMac(info.DeviceSerialNumber),true);
                    }
                }
                
                //计时
                lock (m_DeviceTimingListLock)
                {
                    // The timing entry is reset to 0, so the loop sends 0xff83 on its next pass
                    // even if the device was already being timed.
                    if (m_DeviceTimingList.ContainsKey(info.DeviceSerialNumber))
                    {
                        m_DeviceTimingList.Remove(info.DeviceSerialNumber);
                    }
                    m_DeviceTimingList.Add(info.DeviceSerialNumber, 0);
                }
            }
        }

        /// <summary>
        /// Same formatting as in DTUClientHandler: BitConverter byte order, two hex digits per
        /// byte, joined with dots.
        /// </summary>
        private string ConvertMac(ulong deviceSerialNumber)
        {
            //0x2008151433013004
            string result = "";

            byte[] bytes = System.BitConverter.GetBytes(deviceSerialNumber);
            result = string.Format("{0}.{1}.{2}.{3}.{4}.{5}.{6}.{7}", bytes[0].ToString("X2"), bytes[1].ToString("X2"), bytes[2].ToString("X2"), bytes[3].ToString("X2"), bytes[4].ToString("X2"), bytes[5].ToString("X2"), bytes[6].ToString("X2"), bytes[7].ToString("X2"));

            return result;
        }

        /// <summary>
        /// 移除设备
        /// </summary>
        /// <param name="deviceSerialNumber">设备序列号</param>
        /// <param name="handlerHashCode">设备对象HashCode，用于设备重连接时判断当前设备信息是否重建的设备信息</param>
        public void RemoveDTUDevice(UInt64 deviceSerialNumber, int handlerHashCode)
        {
            // The entry is removed only if its handler has the given hash code, so a close from a
            // replaced connection leaves the newer one listed. For example, if the stored handler
            // hashes to 42 and the call passes 17, the entry stays.
            lock (m_GPRSDTUDeviceListLock)
            {
                if (m_GPRSDTUDeviceList.ContainsKey(deviceSerialNumber))
                {
                    var info = m_GPRSDTUDeviceList[deviceSerialNumber];
                    if (info.Value != null)
                    {
                        var handler=m_GPRSDTUDeviceList[deviceSerialNumber];
                        if (handler.Value.GetHashCode()  == handlerHashCode)
                        {
                            m_GPRSDTUDeviceList.Remove(deviceSerialNumber);
                        }
                    }
                }
            }

            // The timing entry is removed regardless of the hash check above.
            lock (m_DeviceTimingListLock)
            {
                if (m_DeviceTimingList.ContainsKey(deviceSerialNumber))
                {
                    m_DeviceTimingList.Remove(deviceSerialNumber);
                }
            }
        }
        /// <summary>
        /// 获取DTU设备信息
        /// </summary>
        /// <param name="deviceSerialNumber">设备序列号</param>
        /// <returns>设备信息</returns>
        public KeyValuePair<GPRSDTUDeviceInfo, DTUClientHandler> GetGPRSDTUDeviceInfo(UInt64 deviceSerialNumber)
        {
            KeyValuePair<GPRSDTUDeviceInfo, DTUClientHandler> result;
            lock (m_GPRSDTUDeviceListLock)
            {
                // For a missing serial, TryGetValue leaves the default pair with Key and Value
                // both null, which callers test for.
                m_GPRSDTUDeviceList.TryGetValue(deviceSerialNumber, out result);
            }
            return result;
        }

        /// <summary>
        /// 获取所有的DTU设备信息
        /// </summary>
        /// <returns>设备信息</returns>
        public List<GPRSDTUDeviceInfo> GetAllGPRSDTUDeviceInfo()
        {
            // Returns a new list filled under the lock, so callers can enumerate it without
            // holding the lock; entries without device info are left out.
            List<GPRSDTUDeviceInfo> result = new List<GPRSDTUDeviceInfo>();

            lock (m_GPRSDTUDeviceListLock)
            {
                foreach (var item in m_GPRSDTUDeviceList)
                {
                    var tempInfo=item.Value;
                    if (tempInfo.Key != null)
                    {
                        result.Add(item.Value.Key);
                    }
                }
            }
            return result;
        }
    }
}
