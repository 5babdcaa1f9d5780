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
    /// 单台串口服务器设置界面：设备信息页、网络参数页、可选的Modbus页，然后每个串口一页
    /// </summary>
    public class BaseComSettingWindow : BaseSettingWindow
    {
        private BaseDeviceObject m_CurrentDeviceObject;

        /// <summary>
        /// 第一个串口页的索引，设备信息页和网络参数页之后，每加一个可选页加一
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

            ModbusSettingPage modbusSettingPage = null;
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

                if (config.ConnCount > 1)
                {
                    this.Height += 55;
                }

                if (config.IsSupportModbus)
                {
                    modbusSettingPage = new ModbusSettingPage(obj.ModelId);
                }
            }

            AddContentControl(netWorkInfoPage);

            if (modbusSettingPage != null)
            {
                AddContentControl(modbusSettingPage);
                this.m_ComPageStartIndex++;
            }

            //先读取串口编码，串口页才能显示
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

                    // ComIndex从0开始，标题从1开始：ComIndex 0 对应 "Common.Com1" 和 ComTextList 的键 1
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

            this.Height += 60;
        }

        /// <summary>
        /// 由派生类实现，根据index值获取对应页面所需的参数
        /// 第0页为整个设备，串口页之前为第一个网络参数，之后为串口及其ComIndex相同的Socket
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
                        ComParameters com = m_CurrentDeviceObject.ComList[index];
                        List<SocketParameters> socketList = new List<SocketParameters>();
                        foreach (SocketParameters socket in m_CurrentDeviceObject.SocketList)
                        {
                            if (socket != null && socket.ComIndex == com.ComIndex)
                            {
                                socketList.Add(socket);
                            }
                        }
                        parameters = new KeyValuePair<ComParameters, List<SocketParameters>>(com, socketList);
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
        /// 单击完成：当前页退出检查、各串口的C2000端口不能重复、名称长度提示，然后写入设备参数
        /// </summary>
        public override void Finished(Action<bool> action)
        {
            if (m_mainControlList.Count > m_wizardCtrl.SelectedIndex
                && !m_mainControlList[m_wizardCtrl.SelectedIndex].ExitPage(GetWizardParameters(m_wizardCtrl.SelectedIndex)))
            {
                action(false);
                return;
            }

            if (m_CurrentDeviceObject == null || m_CurrentDeviceObject.SocketList == null || m_CurrentDeviceObject.ComList == null || m_CurrentDeviceObject.ComList.Length == 0)
            {
                action(false);
                return;
            }

            Action settingAction = new Action(() =>
            {
                // 每个串口占用 LocalPort 起的 socketCount 个端口（TCP服务器模式只占 LocalPort），不能与其它串口重复
                Dictionary<int, List<int>> comPortListDic = new Dictionary<int, List<int>>();
                int socketCount = m_CurrentDeviceObject.SocketList.Length / m_CurrentDeviceObject.ComList.Length;
                foreach (SocketParameters socket in m_CurrentDeviceObject.SocketList)
                {
                    if (!comPortListDic.ContainsKey(socket.ComIndex))
                    {
                        List<int> portList = new List<int>();
                        bool isHavePort = false;
                        for (int k = 0; k < socketCount; k++)
                        {
                            if (socket.WorkMode == 1 && 0 < k)//工作模式1为TCP服务器（GeneralDeviceComInfoPage的工作方式列表），端口自动使用C2000端口设置的端口
                            {
                                continue;
                            }
                            int port = socket.LocalPort + k;
                            foreach (List<int> ports in comPortListDic.Values)
                            {
                                if (ports.Contains(port))
                                {
                                    isHavePort = true;
                                    break;
                                }
                            }
                            if (isHavePort)
                            {
                                break;
                            }
                            portList.Add(port);
                        }

                        if (isHavePort)
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseComSettingWindow.C2000PortCannotRepeat", this));
                            action(false);
                            return;
                        }
                        comPortListDic.Add(socket.ComIndex, portList);
                    }
                }

                //需要验证密码的型号，先验证密码再写入
                if (DeviceModelManager.Singleton.IsVerifyC2000Password((int)m_CurrentDeviceObject.ModelId, m_CurrentDeviceObject.Version))
                {
                    lock (LanraBex.DeviceAPI.C2000API.s_C2000APILock)
                    {
                        LanraBex.DeviceAPI.C2000API.VerifyC2000Password(m_CurrentDeviceObject.MAC, m_CurrentDeviceObject.VerifyPassword, 500);
                    }
                }

                DeviceSettingManager.Singleton.SetDeviceDetailInfo(m_CurrentDeviceObject, (result) =>
                {
                    string tipInfo = result ? MultiLanguageHelper.GetMultiLanguage("Common.SettingSucceed") : MultiLanguageHelper.GetMultiLanguage("Common.SettingFailed");
                    //关闭提示后再返回结果
                    UiMessageBox.ShowDialog(tipInfo, (result1) =>
                    {
                        action(result);
                    });
                });
            });

            // 名称按GBK字节计算，超过20字节只提示，确定后仍然写入
            byte[] nameByte = System.Text.Encoding.GetEncoding("GBK").GetBytes(m_CurrentDeviceObject.Name ?? "");
            if (nameByte.Length > 20)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.NameLengthTip"), MultiLanguageHelper.GetMultiLanguage("Common.AppTitle"), UiMessageButtons.OKCancel, (dialogResult) =>
                {
                    if (dialogResult == DialogResult.OK)
                    {
                        settingAction();
                    }
                    else
                    {
                        action(false);
                    }
                });
            }
            else
            {
                settingAction();
            }
        }
    }
}
