using System;
using System.Collections.Generic;
using System.Windows;
using LanraBex.Entity;
using LanraBex.Windows.Common;
using LanraBex.Windows.Controls;
using Microsoft.Win32;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows
{
    /// <summary>
    /// 串口服务器设置界面（M208以外的型号）：设备信息页、网络参数页、[Modbus页]、每个串口一页
    /// </summary>
    public class BaseComSettingWindow : BaseSettingWindow
    {
        private BaseDeviceObject m_CurrentDeviceObject;

        /// <summary>
        /// 第一个串口页的索引（设备信息页、网络参数页之后，有Modbus页时再后移一页）
        /// </summary>
        private int m_ComPageStartIndex = 2;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="obj">器件对象</param>
        public BaseComSettingWindow(BaseDeviceObject obj)
        {
            this.m_CurrentDeviceObject = obj;

            AddContentControl(new BaseDeviceInfoPage(obj));
            BaseNetWorkInfoPage netWorkInfoPage = new BaseNetWorkInfoPage(obj);
            netWorkInfoPage.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("BaseNetWorkInfoPage.Title", typeof(BaseNetWorkInfoPage));
            AddContentControl(netWorkInfoPage);
            m_ComPageStartIndex = 2;

            DeviceModelConfigInfo config = DeviceModelManager.Singleton.GetModelConfig((int)obj.ModelId);
            if (config != null)
            {
                if (!string.IsNullOrEmpty(config.NetParameterText))
                {
                    netWorkInfoPage.WizardContentTitle = config.NetParameterText;
                }
                if (!config.AllowSettingDNS)
                {
                    netWorkInfoPage.IsShowDNSSetting = Visibility.Collapsed;
                }
                if (config.IsSupportModbus)
                {
                    AddContentControl(new ModbusSettingPage(obj.ModelId));
                    m_ComPageStartIndex++;
                }
            }

            // 串口编码在建串口页之前读出，串口页才能显示
            bool isSettingComCode = DeviceModelManager.Singleton.IsSettingComCode((int)obj.ModelId, obj.Version);
            if (isSettingComCode)
            {
                DeviceSettingManager.Singleton.LoadComCodes(obj.MAC, obj.ComList);
            }

            if (obj.ComList != null)
            {
                foreach (ComParameters com in obj.ComList)
                {
                    if (com == null)
                    {
                        continue;
                    }
                    // ComIndex从0开始，串口名称从1开始
                    string comTitle = MultiLanguageHelper.GetMultiLanguage("Common.Com" + Convert.ToString(com.ComIndex + 1));
                    if (config != null && config.ComTextList != null && config.ComTextList.ContainsKey(com.ComIndex + 1))
                    {
                        comTitle = config.ComTextList[com.ComIndex + 1];
                    }
                    GeneralDeviceComInfoPage comInfoPage = new GeneralDeviceComInfoPage(obj);
                    if (isSettingComCode)
                    {
                        comInfoPage.ComCodeVisibility = Visibility.Visible;
                    }
                    comInfoPage.CurrentComInfo = com;
                    comInfoPage.WizardContentTitle = comTitle;
                    AddContentControl(comInfoPage);
                }
            }
        }

        /// <summary>
        /// 页0取整个设备，串口页之前的页取第一个网络参数，串口页取该串口及属于它的Socket
        /// </summary>
        /// <param name="index">向导页的索引值</param>
        /// <returns>页面所需的参数</returns>
        public override object GetWizardParameters(int index)
        {
            object parameters = null;
            if (m_CurrentDeviceObject != null && index >= 0)
            {
                if (index == 0)
                {
                    parameters = m_CurrentDeviceObject;
                }
                else if (index < m_ComPageStartIndex)
                {
                    if (m_CurrentDeviceObject.NetWorkList != null && m_CurrentDeviceObject.NetWorkList.Length > 0)
                    {
                        parameters = m_CurrentDeviceObject.NetWorkList[0];
                    }
                }
                else if (m_CurrentDeviceObject.SocketList != null && m_CurrentDeviceObject.ComList != null)
                {
                    index -= m_ComPageStartIndex;
                    if (m_CurrentDeviceObject.ComList.Length > index)
                    {
                        ComParameters comObj = m_CurrentDeviceObject.ComList[index];
                        List<SocketParameters> socketList = new List<SocketParameters>();
                        foreach (var socket in m_CurrentDeviceObject.SocketList)
                        {
                            if (socket != null && socket.ComIndex == comObj.ComIndex)
                            {
                                socketList.Add(socket);
                            }
                        }
                        parameters = new KeyValuePair<ComParameters, List<SocketParameters>>(comObj, socketList);
                    }
                }
            }
            return parameters;
        }

        /// <summary>
        /// 导入设置
        /// </summary>
        public override void ImportConfig()
        {
            if (m_CurrentDeviceObject != null)
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Filter = MultiLanguageHelper.GetMultiLanguage("BaseComSettingWindow.ConfigFile", this) + "|*.xml";
                if (dlg.ShowDialog() == true)
                {
                    string message = "";
                    if (ImportAndExportManager.Singleton.ImportComSettingConfig(dlg.FileName, m_CurrentDeviceObject, out message))
                    {
                        for (int i = 0; i < m_mainControlList.Count; i++)
                        {
                            m_mainControlList[i].EnterPage(GetWizardParameters(i));
                        }
                    }
                    else
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseComSettingWindow.ImportFailed", this) + message);
                    }
                }
            }
        }

        /// <summary>
        /// 导出设置
        /// </summary>
        public override void ExportConfig()
        {
            if (m_CurrentDeviceObject != null)
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Filter = MultiLanguageHelper.GetMultiLanguage("BaseComSettingWindow.ConfigFile", this) + "|*.xml";
                if (dlg.ShowDialog() == true)
                {
                    string message = "";
                    if (!ImportAndExportManager.Singleton.ExportComSettingConfig(dlg.FileName, m_CurrentDeviceObject, out message))
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseComSettingWindow.ExportFailed", this) + message);
                    }
                }
            }
        }

        /// <summary>
        /// 当前页通过检查后把设备参数写入设备，等待写入结果
        /// </summary>
        /// <returns>是否设置成功</returns>
        public override bool Finished()
        {
            if ((this.m_mainControlList.Count > this.m_wizardCtrl.SelectedIndex)
                && !this.m_mainControlList[this.m_wizardCtrl.SelectedIndex].ExitPage(GetWizardParameters(this.m_wizardCtrl.SelectedIndex)))
            {
                return false;
            }
            bool returnResult = false;
            bool isWait = true;
            DeviceSettingManager.Singleton.SetDeviceDetailInfo(this.m_CurrentDeviceObject, result =>
            {
                returnResult = result;
                isWait = false;
            });
            while (isWait)
            {
                WelneTro.UiApplication.DoEvents();
            }
            return returnResult;
        }
    }
}
