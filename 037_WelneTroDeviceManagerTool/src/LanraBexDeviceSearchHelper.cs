/*
 * Searches the local network for serial servers through the C2000 API on a thread-pool thread and
 * hands the found devices to a callback on the WPF UI thread. The shared instance is created
 * lazily by Single. SearchDevice returns at once, and the callback runs later through the
 * dispatcher. Each raw DEVICEINFO entry is converted to a BaseDeviceObject and is kept only if the
 * conversion succeeds and a model name is present.
 */
namespace WelneTro.DeviceManagerTool
{
    using System;
    using System.Collections.Generic;
    using LanraBex.DeviceAPI;
    using LanraBex.Entity;
    using LanraBex.Windows.Common;
    using System.Threading;
    using System.Windows;

    /// <summary>
    /// V-COM搜索设备帮助类，调用VCom.DeviceAPI.dll搜索串口服务器
    /// </summary>
    public class LanraBexDeviceSearchHelper
    {
        /// <summary>
        /// Backing field for Single, created on the first read.
        /// </summary>
        static LanraBexDeviceSearchHelper s_Single;

        public static LanraBexDeviceSearchHelper Single
        {
            get
            {
                if (s_Single == null)
                {
                    s_Single = new LanraBexDeviceSearchHelper();
                }
                return s_Single;
            }
        }

        /// <summary>
        /// Private, so instances only come from Single.
        /// </summary>
        LanraBexDeviceSearchHelper()
        {

        }

        public void SearchDevice(Action<List<BaseDeviceObject>> action)
        {

            // The work is queued so that the caller, often the UI thread, is not blocked while the
            // search runs.
            ThreadPool.QueueUserWorkItem((args) =>
                {
                    List<BaseDeviceObject> deviceList = new List<BaseDeviceObject>();
                    try
                    {
                        // Remote setting is closed before the search starts.
                        LanraBex.Windows.Common.DeviceSettingManager.Singleton.CloseRemoteSetting();
                        // Result buffer of 300 entries. The same 300 is passed as the capacity, so
                        // at most that many devices come back.
                        DEVICEINFO[] deviceinfoArr = new DEVICEINFO[300];
                        int count = 0;

                        // The shared API lock keeps this search from overlapping other C2000API
                        // calls that take the same lock, such as password verification in the
                        // setting window.
                        lock (LanraBex.DeviceAPI.C2000API.s_C2000APILock)
                        {
                            count = LanraBex.DeviceAPI.C2000API.SearchDevice(deviceinfoArr, 300, 1000);
                        }

                        // A count of zero or below yields an empty list, and that list is still
                        // delivered to the callback.
                        if (count > 0)
                        {
                            for (int index = 0; index < count; index++)
                            {
                                BaseDeviceObject device = LanraBex.Windows.Common.DeviceConvertor.DeviceInfoToDeviceObject(deviceinfoArr[index]);
                                if (device != null)
                                {
                                    // Devices with a blank Model are dropped, but every raw entry
                                    // is logged either way.
                                    if (!string.IsNullOrWhiteSpace(device.Model))
                                    {
                                        deviceList.Add(device);
                                    }
                                }
                                WelneTro.TestHelper.OutputMsg(string.Format("搜索到串口服务器，IP：{0} MAC：{1} 型号：{2} 是否存在：{3}", deviceinfoArr[index].strIP, deviceinfoArr[index].strMAC, deviceinfoArr[index].dwModel, device != null));
                            }
                        }

                        if (action != null)
                        {
                            // BeginInvoke queues the callback on the UI thread, so the action can
                            // touch WPF controls.
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                action(deviceList);
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        WelneTro.TestHelper.OutputMsg("搜索串口服务器出错：" + ex.ToString());
                        // On failure, the devices collected before the exception are still
                        // delivered, so a non-null action always receives a list, possibly empty.
                        if (action != null)
                        {
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                action(deviceList);
                            }));
                        }
                    }
                });
        }
    }
}
