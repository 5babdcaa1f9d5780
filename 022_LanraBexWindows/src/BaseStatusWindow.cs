/*
 * Shows a device's status as wizard pages and keeps them current by polling. The constructor adds
 * a device-info page and a network-info page. It then starts a 1.5-second DispatcherTimer. Each
 * tick fetches the device's status again by MAC from DeviceStatusManager, reloads COM codes when
 * the model uses them, and re-enters the selected page with data from GetWizardParameters.
 * OnClosing stops the timer so that no tick fires after the window closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LanraBex.Entity;
using LanraBex.Windows.Common;
using LanraBex.Windows.Controls;

namespace LanraBex.Windows
{
    public class BaseStatusWindow : BaseSettingWindow
    {
        /// <summary>
        /// Each successful tick replaces this with the freshly fetched status, so
        /// GetWizardParameters reads the latest object that was fetched.
        /// </summary>
        private BaseDeviceObject m_CurrentDeviceObject;
        private System.Windows.Threading.DispatcherTimer m_Timer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Taken once in the constructor. Polling looks up the device by this MAC rather than by
        /// the object, because m_CurrentDeviceObject is swapped out on every refresh.
        /// </summary>
        private string m_CurrentMAC = "";


        public BaseStatusWindow(BaseDeviceObject obj)
        {
            m_CurrentDeviceObject = obj;
            if (m_CurrentDeviceObject != null)
            {
                m_CurrentMAC = m_CurrentDeviceObject.MAC;
            }
            AddContentControl(new BaseDeviceInfoPage(obj, true));
            AddContentControl(new BaseNetWorkInfoPage(obj, true));
            SetStatusWindow();
            this.Height = 630;
            m_IsStatusView = true;

            // Evaluated once and captured by the tick handler. The COM-code reload in every
            // refresh therefore follows the model and version of the object passed in, even after
            // that object is replaced.
            bool isSettingComCode = obj != null && DeviceModelManager.Singleton.IsSettingComCode((int)obj.ModelId, obj.Version);
            if (isSettingComCode)
            {
                DeviceSettingManager.Singleton.LoadComCodes(obj.MAC, obj.ComList);
                this.Height += 20;
            }

            m_Timer = new System.Windows.Threading.DispatcherTimer();
            m_Timer.Interval = TimeSpan.FromMilliseconds(1500);
            m_Timer.Tick += (sender, args) =>
            {
                // The timer stops first and restarts at the end, so the next 1500 ms interval
                // counts from when this refresh finished and a slow status request does not lead
                // straight into another.
                m_Timer.Stop();

                if (m_CurrentMAC != "")
                {
                    try
                    {
                        m_CurrentDeviceObject = DeviceStatusManager.Singleton.GetDeviceStatusInfo(m_CurrentMAC);
                        if (isSettingComCode)
                        {
                            DeviceSettingManager.Singleton.LoadComCodes(m_CurrentDeviceObject.MAC, m_CurrentDeviceObject.ComList);
                        }
                        // Re-entering the selected page with fresh parameters redraws it. Any
                        // exception here or in the fetch is swallowed, so the Start below still
                        // runs and polling continues.
                        m_wizardCtrl.WizardContentList[m_wizardCtrl.SelectedIndex].EnterPage(GetWizardParameters(m_wizardCtrl.SelectedIndex));
                    }
                    catch { }
                }
                m_Timer.Start();
            };
            m_Timer.Start();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            m_Timer.IsEnabled = false;
            m_Timer.Stop();
        }

        /// <summary>
        /// Maps a wizard page index to that page's data. Index 0 gets the whole device object, 1
        /// gets the first network entry, and 2 and above get one COM together with its sockets. The
        /// result is null when there is no device object, the index is negative, or the needed list
        /// is missing or too short.
        /// </summary>
        public override object GetWizardParameters(int index)
        {
            object parameters = null;
            if (m_CurrentDeviceObject != null && index >= 0)
            {
                if (index == 0)
                {
                    parameters = m_CurrentDeviceObject;
                }
                else if (index == 1)
                {
                    if (m_CurrentDeviceObject.NetWorkList != null && m_CurrentDeviceObject.NetWorkList.Length > 0)
                    {
                        parameters = m_CurrentDeviceObject.NetWorkList[0];
                    }
                }
                else if (m_CurrentDeviceObject.SocketList != null && m_CurrentDeviceObject.ComList != null)
                {
                    // Pages after the first two are COM pages. For example, index 3 selects
                    // ComList[1] and the sockets whose ComIndex is 1. The bound check also needs
                    // SocketList.Length to exceed that COM index.
                    index -= 2;

                    if (m_CurrentDeviceObject.SocketList.Length > index && m_CurrentDeviceObject.ComList.Length > index)
                    {
                        ComParameters comObj = m_CurrentDeviceObject.ComList[index];
                        List<SocketParameters> socketList = new List<SocketParameters>();
                        foreach (var socket in m_CurrentDeviceObject.SocketList)
                        {
                            if (socket.ComIndex == comObj.ComIndex)
                                socketList.Add(socket);
                        }

                        parameters = new KeyValuePair<ComParameters, List<SocketParameters>>(comObj, socketList);
                    }
                }
            }



            return parameters;
        }
    }
}
