/*
 * Base user control for editing one device point. It holds the device and the point, and it can
 * narrow the point's Min/Max range using the value of another point on the same device.
 * AdjustPointValueRange opens a connection through CreateCollectCommunication, which picks a
 * network-client or serial-port connection, retries initialization once and passes the connection
 * (or null) to a callback. That callback collects data, finds the linked range point by PVRIndex
 * and reads its integer value. It then looks that value up in the table ParsePVRDic builds from
 * PVRDesc. Subclasses override GetDevicePointValue to return the edited value.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;

namespace WelneTro.DeviceManagerTool.DevicePointControl
{
    /// <summary>
    /// 设备点控件基类
    /// </summary>
    public class BaseDevicePointControl : UserControl
    {
        #region Property
        
        /// <summary>
        /// Registered with Visible as the default, so labels show unless a caller sets this
        /// property.
        /// </summary>
        public static readonly DependencyProperty LabelVisibilityProperty = DependencyProperty.Register(
            "LabelVisibility",
            typeof(Visibility), 
            typeof(BaseDevicePointControl),
            new UIPropertyMetadata(Visibility.Visible));

        public Visibility LabelVisibility
        {
            get { return (Visibility)GetValue(LabelVisibilityProperty); }
            set { SetValue(LabelVisibilityProperty, value); }
        }

        /// <summary>
        /// Neither constructor sets this; it must be assigned before AdjustPointValueRange, or that
        /// method reports success without changing anything.
        /// </summary>
        public Device CurrentDevice
        {
            get;
            set;
        }

        private DevicePointModel m_CurrentDevicePoint = null;
        public DevicePointModel CurrentDevicePoint
        {
            get 
            {
                return m_CurrentDevicePoint; 
            }
            set
            {
                m_CurrentDevicePoint = value;
            }
        }

        #endregion

        /// <summary>
        /// Stores the point being edited; the parameterless constructor leaves CurrentDevicePoint
        /// null until it is assigned.
        /// </summary>
        public BaseDevicePointControl(DevicePointModel devicePoint)
        {
            m_CurrentDevicePoint = devicePoint;
        }
        public BaseDevicePointControl()
        {
        }

        /// <summary>
        /// The base control has no editor of its own, so it returns null; derived controls return
        /// the value from their own inputs.
        /// </summary>
        public virtual object GetDevicePointValue()
        {
            return null;
        }

        /// <summary>
        /// On every handled path the callback gets true. The string is empty on success or skip and
        /// holds a message only when an exception is caught. A null callback makes the method
        /// return at once, so no connection is opened.
        /// </summary>
        public virtual void AdjustPointValueRange(Action<bool, string> resultAction)
        {
            if (resultAction == null)
            {
                return;
            }

            var device = CurrentDevice;
            var point = m_CurrentDevicePoint;
            if (device == null || point == null)
            {
                resultAction(true, "");
                return;
            }
            // A PVRIndex of zero or less, or one equal to the point's own index, is treated as
            // having no linked range point.
            if (point.PVRIndex <= 0 || point.PVRIndex == point.DevicePointIndex)
            {
                resultAction(true, "");
                return;
            }

            // The callback can receive null when no connection could be made; the lookup below
            // then uses the values already stored in DevicePointList.
            this.CreateCollectCommunication(device, delegate(BaseDeviceCommunication communication)
            {
                try
                {
                    //通过communication获取该设备的全部点
                    if (communication != null)
                    {
                        // Collection and disposal both finish before DevicePointList is searched,
                        // so the lookup reads whatever the collection left in the point list.
                        communication.StartCollectData(1000);
                        communication.Dispose();
                    }

                    DevicePointModel pointTarget = null;
                    foreach (var pnt in device.DevicePointList)
                    {
                        // The first point whose index equals PVRIndex is used; later duplicates
                        // are ignored.
                        if (pnt.DevicePointIndex == point.PVRIndex) //关联点
                        {
                            pointTarget = pnt;
                            break;
                        }
                    }
                    if (pointTarget == null || string.IsNullOrEmpty(point.PVRDesc))
                    {
                        TestHelper.OutputLog(string.Format("设备点{0}关联的范围点[index: {1}]为空({2})或范围点定义为空({3})",
                            point.DevicePointName, point.PVRIndex, (pointTarget == null), string.IsNullOrEmpty(point.PVRDesc)), LogLevel.Warn);
                        resultAction(true, "");
                        return;
                    }
                    int pointValue = 0;
                    // The range point's value must be an integer string such as "2"; otherwise
                    // Min/Max stay as they were.
                    if (!int.TryParse(pointTarget.DevicePointValue, out pointValue))
                    {
                        TestHelper.OutputLog(string.Format("设备点{0}关联的范围点[index: {1}]的当前点值[{2}]不是整数", 
                            point.DevicePointName, point.PVRIndex, pointTarget.DevicePointValue), LogLevel.Warn);
                        resultAction(true, "");
                        return;
                    }
                    var dic = ParsePVRDic(point.PVRDesc);  
                    Tuple<int, uint> temp;
                    // With PVRDesc "1,0~10v;2,0~20mA" and a range-point value of 2, the entry for
                    // key 2 sets MinValue 0 and MaxValue 20. A value with no entry leaves the
                    // previous range in place.
                    if (dic.TryGetValue(pointValue, out temp))
                    {
                        point.MinValue = temp.Item1;
                        point.MaxValue = temp.Item2;
                    }
                    else
                    {
                        TestHelper.OutputLog(string.Format("设备点{0}关联的范围点[index: {1}]的当前点值[{2}]没有关联数据范围",
                            point.DevicePointName, point.PVRIndex, pointTarget.DevicePointValue), LogLevel.Warn);
                    }

                    resultAction(true, "");
                }
                catch (Exception ex)
                {
                    TestHelper.OutputMsg(string.Format("AdjustPointValueRange 调整点值范围异常, 原因: {0}", ex), true);
                    // The flag is true here as well, so only the non-empty message tells the
                    // caller that the adjustment failed.
                    resultAction(true, "adjust point value range failed");
                }
            });
        }

        /// <summary>
        /// 解析返回数据值范围
        /// </summary>
        /// <param name="pointDesc"></param>
        /// <returns></returns>
        private Dictionary<int, Tuple<int, uint>> ParsePVRDic(string pointDesc)
        {
            string c = "1,0~10v;2,0~20mA";
            //数据结构： 1,0~10v;2,0~20mA;0,无效
            Dictionary<int, Tuple<int, uint>> dic = new Dictionary<int, Tuple<int, uint>>();
            if (!string.IsNullOrEmpty(c))
            {
                // Each ';'-separated entry has the form key,range; empty entries from doubled or
                // trailing semicolons are dropped.
                foreach (string str in pointDesc.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                {
                    //1,0~10v 或 0,无效
                    string[] s = str.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    int key; int min; uint max;
                    // Entries whose key is not an integer are skipped.
                    if (int.TryParse(s[0], out key))   //0或1
                    {
                        // Tracing "0~20mA": the trailing "mA" is removed, giving "0~20", which
                        // splits into "0" and "20". A range with no digits, such as "无效", becomes
                        // empty and fails the parse below.
                        string[] sMinMax = System.Text.RegularExpressions.Regex.Split(
                            System.Text.RegularExpressions.Regex.Replace(s[1], @"[^\d]+$", ""), @"[^\d]+"); //去掉非数字结尾的字符， 并用非数字分隔
                        if (sMinMax.Length > 0 && int.TryParse(sMinMax[0], out min))
                        {
                            max = (uint)min;
                            // An entry is stored only when both numbers parse, so a single number
                            // like "1,5v" adds nothing. A repeated key overwrites the earlier
                            // entry.
                            if (sMinMax.Length > 1 && uint.TryParse(sMinMax[1], out max)) //min~max中的max, 可重新定义
                            {
                                dic[key] = Tuple.Create<int, uint>(min, max);
                            }
                        }
                    }
                }
            }
            // Returns an empty dictionary when no entry parses, and AdjustPointValueRange then
            // only logs that the value has no range.
            return dic;
        }

        /// <summary>
        /// 创建通信连接
        /// </summary>
        /// <param name="device"></param>
        /// <param name="action"></param>
        protected void CreateCollectCommunication(Device device, Action<BaseDeviceCommunication> action)
        {
            // Stays null for network devices of other classes, and for cascaded devices without a
            // parent.
            var communication = (BaseDeviceCommunication)null;
            if (device is NetDevice)
            {
                var netDevice = device as NetDevice;
                if (netDevice.DeviceClass == SyvoroClass.M1 ||
                    netDevice.DeviceClass == SyvoroClass.LANRABEX)
                {
                    // The server handle is stored on the device before the client communication is
                    // constructed. A direct network device is looked up by its own MAC address, a
                    // cascaded one by its parent's.
                    if (netDevice.DeviceType == DeviceTypeEnum.NetWorkDevice) //客户端连接
                    {
                        netDevice.ServerHandle = ServerCommunicationManager.Single.GetDeviceConnectHandle(netDevice.MACAddress);
                        communication = new NetWorkClientCommunication(netDevice);
                        TestHelper.OutputMsg("获取到客户端连接句柄：" + netDevice.ServerHandle.ToString(), true);
                    }
                    else //级联使用父对象MAC
                    {
                        TestHelper.OutputMsg("获取级联设备通讯句柄", true);
                        if (netDevice.ParentDevice != null)
                        {
                            netDevice.ServerHandle = ServerCommunicationManager.Single.GetDeviceConnectHandle(netDevice.ParentDevice.MACAddress);
                            TestHelper.OutputMsg("获取级联设备父对象通讯句柄：" + netDevice.ServerHandle.ToString(), true);
                            communication = new NetWorkClientCommunication(netDevice);
                            TestHelper.OutputMsg("获取到客户端连接句柄：" + netDevice.ServerHandle.ToString(), true);
                        }
                        else
                        {
                            TestHelper.OutputMsg("获取级联设备通讯句柄失败，父对象为空", true);
                        }
                    }
                }
            }
            else
            {
                // Every device that is not a NetDevice is treated as serial; the 'as' cast gives
                // null if the device is not a SerialPortDevice.
                communication = new SerialPortCommunication(device as SerialPortDevice);
            }

            // The callback is still called with null, so the caller's work runs even when no
            // connection exists.
            if (communication == null)
            {
                if (action != null)
                {
                    action(communication);
                }
                return;
            }

            // Initialization is tried at most twice. If the second attempt fails, a message is
            // shown, the connection is disposed and null is passed on. In each branch the callback
            // is called once, from inside the StartInit callback.
            communication.StartInit(delegate(bool result)
            {
                if (!result)
                {
                    communication.StartInit(delegate(bool result1)
                    {
                        if (!result1)
                        {
                            MainWindow.OutputMsg(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.ConnectDeviceFailed"));
                            communication.Dispose();
                            communication = null;
                        }
                        if (action != null)
                        {
                            action(communication);
                        }
                    });
                }
                else
                {
                    if (action != null)
                    {
                        action(communication);
                    }
                }
            });
        }
    }
}
