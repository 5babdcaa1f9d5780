/*
 * Builds a settings wizard that applies communication settings to a batch of devices: a network
 * page is added first, then a com page whose type depends on the model config of the first device
 * in the list. The page layout, the DNS option and the com code option all come from the first
 * device. The password option is set by scanning every device. ImportConfig reads an XML file into
 * the pages at wizard positions 0 and 1, which relies on the order in which the constructor added
 * them. It then re-enters each main control with fresh wizard parameters.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Animation;
using LanraBex.Entity;
using LanraBex.Windows.Common;
using LanraBex.Windows.Controls;
using Microsoft.Win32;
using LanraBex.Helper;
using LanraBex.Message;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows
{
    /// <summary>
    /// 多台设备通信
    /// </summary>
    public partial class BaseBatchComSettingWindow : BaseSettingWindow
    {
        /// <summary>
        /// Set only when the constructor gets a non-empty list; otherwise it stays null.
        /// </summary>
        List<BaseDeviceObject> m_DeviceList;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="deviceList">设备集合</param>
        public BaseBatchComSettingWindow(List<BaseDeviceObject> deviceList)
        {
            // With an empty list no page is added at all and the window opens without content.
            if (deviceList.Count > 0)
            {
                m_DeviceList = deviceList;

                BaseBatchNetWorkSettingPage baseNetWorkSettingPage = new BaseBatchNetWorkSettingPage();

                this.AddContentControl(baseNetWorkSettingPage);

                // Only the first device's model is looked up here; the models of the other devices
                // are not consulted for the layout.
                DeviceModelConfigInfo caDeviceModelConfigInfo = DeviceModelManager.Singleton.GetModelConfig((int)deviceList[0].ModelId);

                if (caDeviceModelConfigInfo != null)
                {
                    if (!caDeviceModelConfigInfo.AllowSettingDNS)                      
                    {
                        baseNetWorkSettingPage.IsShowDNSSetting = System.Windows.Visibility.Collapsed;
                    }

                    // 判断是否要验证C2000密码
                    if (CheckIsVerifyC2000Password(deviceList))
                    {
                        baseNetWorkSettingPage.VerifyPasswordVisibility = System.Windows.Visibility.Visible;
                    }

                    bool isSettingComCode = DeviceModelManager.Singleton.IsSettingComCode((int)deviceList[0].ModelId, deviceList[0].Version);
                    BaseBatchComSettingPage baseComSettingPage;

                    switch (caDeviceModelConfigInfo.SettingType)
                    {
                        // SettingType 0 and any value other than 1 both produce the standard com
                        // page; only 1 selects the data-distribution page.
                        case 0:
                        default:
                            {
                                baseComSettingPage = new BaseBatchComSettingPage((int)deviceList[0].ModelId);
                                // The page starts out with the first com entry of the first
                                // device.
                                baseComSettingPage.CurrentComInfo = deviceList[0].ComList[0];

                                if (isSettingComCode)
                                {
                                    baseComSettingPage.ComCodeVisibility = System.Windows.Visibility.Visible;
                                }

                                this.AddContentControl(baseComSettingPage);
                                break;
                            }
                        case 1:
                            {
                                DataDistributionBatchComSettingPage dataDistributionBatchNetWorkSettingPage = new DataDistributionBatchComSettingPage((int)deviceList[0].ModelId);
                                this.AddContentControl(dataDistributionBatchNetWorkSettingPage);
                                // The data-distribution layout also shows the lower-device setting
                                // on the network page.
                                baseNetWorkSettingPage.LowerDeviceSettingVisibility = System.Windows.Visibility.Visible;
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// 判断是否要验证C2000密码
        /// </summary>
        /// <param name="deviceList"></param>
        /// <returns></returns>
        private bool CheckIsVerifyC2000Password(List<BaseDeviceObject> deviceList)
        {
            // Stops at the first device whose model and version require the check; an empty list
            // gives false.
            bool isVerify = false;

            foreach (BaseDeviceObject msDeviceObject in deviceList)
            {
                if (DeviceModelManager.Singleton.IsVerifyC2000Password((int)msDeviceObject.ModelId, msDeviceObject.Version))
                {
                    isVerify = true;
                    break;
                }
            }

            return isVerify;
        }

        public override void ImportConfig()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            // The localized label is joined to the "*.xml" pattern, so the dialog lists only XML
            // files.
            openFileDialog.Filter = MultiLanguageHelper.GetMultiLanguage("BaseComSettingWindow.ConfigFile", typeof(BaseComSettingWindow)) + "|*.xml";
            if (openFileDialog.ShowDialog() == true)
            {

                string errorMessage = "";
                NetWorkParameters caNetParm = new NetWorkParameters();
                bool serverModelEnable = true;
                bool clientModelEnable = true;
                // The cast gives null if position 0 holds some other page type, and in that case
                // nothing is imported.
                BaseBatchNetWorkSettingPage caBaseBatchNetWorkSettingPage = (object)this.m_wizardCtrl.WizardContentList[0]
                        as BaseBatchNetWorkSettingPage;
                // Declared dynamic because position 1 may hold either com page type;
                // CurrentSocketInfo and CurrentComInfo are resolved at run time.
                dynamic comSettingPage = this.m_wizardCtrl.WizardContentList[1];
                if (caBaseBatchNetWorkSettingPage != null && comSettingPage != null)
                {
                    // The manager fills caNetParm and the com page's socket and com objects
                    // directly. On failure the localized message with errorMessage appended is
                    // shown, and the network page fields below are not updated.
                    if (!ImportAndExportManager.Singleton.ImportBatchComSettingCinfig(openFileDialog.FileName, caNetParm, comSettingPage.CurrentSocketInfo, comSettingPage.CurrentComInfo, out serverModelEnable, out clientModelEnable, out errorMessage))
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseComSettingWindow.ImportFailed", typeof(BaseComSettingWindow)) + errorMessage);
                        return;
                    }

                    // The imported flag is inverted: a value that converts to true sets the page's
                    // UseStaticIP to false.
                    caBaseBatchNetWorkSettingPage.UseStaticIP = !Convert.ToBoolean(caNetParm.UseStaticIP);
                    caBaseBatchNetWorkSettingPage.IPAddr = caNetParm.IPAddr;
                    caBaseBatchNetWorkSettingPage.IPNetMask = caNetParm.IPNetMask;
                    caBaseBatchNetWorkSettingPage.IPGateway = caNetParm.IPGateway;
                    caBaseBatchNetWorkSettingPage.IPDnsServer = caNetParm.IPDnsServer;
                    caBaseBatchNetWorkSettingPage.LowerDeviceCom = caNetParm.LowerDeviceCom;

                    // Each main control re-enters with the parameters that GetWizardParameters
                    // returns for its own index.
                    for (int i = 0; i < this.m_mainControlList.Count; i++)
                    {
                        this.m_mainControlList[i].EnterPage(this.GetWizardParameters(i));
                    }
                }
            }
        }
    }
}
