/*
 * Wizard dialog that loads and saves per-serial-port preset command settings for one device. The
 * constructor adds one PresetCommandPage per port and seeds an empty ComPresetCommandInfo under
 * each zero-based port number. On load, a thread-pool worker sends a request per port, stores the
 * replies that name the right port, then on the UI thread opens the first page with port 0's
 * entry. GetWizardParameters hands pages their entries, and Finished writes each entry back in
 * port order, stopping at the first port the device does not confirm, then applies the settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using LanraBex.Entity;
using LanraBex.Windows.Common;
using LanraBex.DeviceAPI;

namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// 预置命令向导
    /// </summary>
    public class PresetCommandDialog : BaseSettingWindow
    {
        private BaseDeviceObject m_Device;
        /// <summary>
        /// Number of ports and pages; Init resets it to 1 and raises it only when the model config
        /// gives a positive ComCount.
        /// </summary>
        private int m_ComCount = 1;

        /// <summary>
        /// Keyed by zero-based port number; Init fills every key from 0 to m_ComCount - 1, so each
        /// port has an entry even when loading fails.
        /// </summary>
        private Dictionary<int, ComPresetCommandInfo> m_ComPresetCommandInfoList = new Dictionary<int, ComPresetCommandInfo>();

        public PresetCommandDialog(BaseDeviceObject device)
        {
            m_Device = device;
            this.Loaded += new RoutedEventHandler(PresetCommandDialog_Loaded);
            Init();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            this.Height = 600;
            this.m_ComCount = 1;
            DeviceModelConfigInfo modelConfig = DeviceModelManager.Singleton.GetModelConfig((int)m_Device.ModelId);
            if (modelConfig != null)
            {
                if (modelConfig.ComCount > 0)
                {
                    this.m_ComCount = modelConfig.ComCount;
                }
            }



            for (int i = 0; i < this.m_ComCount; i++)
            {
                PresetCommandPage page = new PresetCommandPage((int)m_Device.ModelId);
                // Titles are one-based, so port 0 is shown as 串口1.
                page.WizardContentTitle = string.Format("串口{0}",i+1);
                this.AddContentControl(page);
                this.m_ComPresetCommandInfoList[i] = new ComPresetCommandInfo
                {
                    Com = i
                };
            }


        }

        private void PresetCommandDialog_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(PresetCommandDialog_Loaded);
            this.ShowLoadingControl("正在获取配置...");
            // The device requests run off the UI thread; the UI is touched again only through
            // Dispatcher.BeginInvoke after the loop ends.
            System.Threading.ThreadPool.QueueUserWorkItem(obj =>
            {
                bool isSuccess = true;
                for (int i = 0; i < this.m_ComCount; i++)
                {
                    // BitConverter gives little-endian bytes on little-endian machines, and
                    // reversing makes them big-endian: port 1 becomes 00 00 00 01.
                    byte[] param = BitConverter.GetBytes((Int32)i);
                    Array.Reverse(param);

                    byte[] results = new byte[1336];
                    // resultsLen starts as the buffer capacity and is passed by ref into the
                    // request.
                    int resultsLen = results.Length;
                    bool bRet = C2000API.SendDataToC2000(m_Device.MAC, 0xFF41, param, param.Length, results, ref resultsLen, 2000);
                    if (bRet)
                    {
                        ComPresetCommandInfo item = new ComPresetCommandInfo();
                        item.FromBytes(results);

                        // A reply for another port is replaced by an empty entry for this port, so
                        // a wrong port's data cannot be stored here, and the load counts as failed.
                        if (item.Com == i)
                        {
                            m_ComPresetCommandInfoList[i] = item;
                        }
                        else
                        {
                            isSuccess = false;
                            m_ComPresetCommandInfoList[i] = new ComPresetCommandInfo
                            {
                                Com = i
                            };  
                        }

                        // The 100 ms pause follows only successful requests; a failed request goes
                        // straight on to the next port.
                        System.Threading.Thread.Sleep(100);
                    }
                    else
                    {
                        // A failed request keeps the empty entry seeded in Init for this port.
                        isSuccess = false;
                    }
                }
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.HideLoadingControl();
                    // m_ComCount is at least 1, so page 0 and key 0 always exist here.
                    this.GetContentControlList()[0].EnterPage(this.m_ComPresetCommandInfoList[0]);
                    if (!isSuccess)
                    {
                        MessageBox.Show("获取预置命令失败!");
                    }
                }));
            });
        }

        #region 加载

        private void ShowLoadingControl(string msg)
        {
        }

        private void HideLoadingControl()
        {
        }
        #endregion

        /// <summary>
        /// An index with no entry gets a fresh object that is not stored in the dictionary, so
        /// edits to it are not sent by Finished.
        /// </summary>
        public override object GetWizardParameters(int index)
        {
            ComPresetCommandInfo item = null;
            if (!m_ComPresetCommandInfoList.TryGetValue(index, out item))
            {
                item = new ComPresetCommandInfo();
            }
            return item;
        }

        /// <summary>
        /// 编辑完成
        /// </summary>
        /// <returns></returns>
        public override bool Finished()
        {
            // Runs on the calling thread, one request per port in order. Ports before a failing
            // one have already been written when it returns false.
            this.ShowLoadingControl("正在保存配置...");

            for (int i = 0; i < this.m_ComCount; i++)
            {
                ComPresetCommandInfo obj = null;
                if (m_ComPresetCommandInfoList.TryGetValue(i, out obj))
                {
                    byte[] param = obj.ToBytes();
                    byte[] results = new byte[4];
                    int resultsLen = results.Length;
                    bool bRet = C2000API.SendDataToC2000(m_Device.MAC, 0xFF03, param, param.Length, results, ref resultsLen);
                    if (bRet)
                    {
                        int offset = 0;
                        // The four-byte reply is read from offset 0; any value other than 1 counts
                        // as a failure for this port.
                        int nRet = LanraBex.Entity.DeviceDataParse.ReadInt32(results, ref offset, true);
                        if (nRet != 1)
                        {
                            bRet = false;
                        }
                    }
                    if (!bRet)
                    {
                        this.HideLoadingControl();
                        // The message names the failing port one-based, so a failure at index 0
                        // reports 串口1.
                        UiMessageBox.ShowDialog(string.Format("串口{0}配置失败!",i+1), null);
                        return false;
                    }
                }
            }
            // Reached only when every port succeeded; Finished returns true once the call has been
            // made.
            C2000API.ApplySetting(m_Device.MAC, 1000);

            return true;
        }
    }
}
