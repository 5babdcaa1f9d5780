/*
 * Edit dialog for the M208 model with a single network page. Page 0 receives the first network
 * entry, and Finished checks that page, writes the device settings and passes the write result to
 * the caller. In status view nothing is written and Finished reports success.
 */
using System;

namespace WelneTro.DeviceManagerTool
{
    using LanraBex.DeviceAPI;
    using LanraBex.Entity;
    using LanraBex.Windows;
    using LanraBex.Windows.Common;
    using LanraBex.Windows.Controls;

    public class LanraBexM208SettingWindow : BaseSettingDialog
    {

        BaseDeviceObject m_CurrentDeviceObject;
        bool m_IsStatusView;

        public LanraBexM208SettingWindow(BaseDeviceObject obj, bool isStatusView = false)
        {
            this.m_IsStatusView = isStatusView;
            this.m_CurrentDeviceObject = obj;

            // The dialog is made taller for this model's page.
            this.Height += 20;

            M208NetWorkInfoPage netWorkInfoPage = new M208NetWorkInfoPage(isStatusView);
            netWorkInfoPage.WizardContentTitle = WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.DeviceParamSetting");
            AddContentControl(netWorkInfoPage);

        }

        /// <summary>
        /// Only index 0 maps to data. Any other index, a missing device or an empty NetWorkList
        /// yields null.
        /// </summary>
        public override object GetWizardParameters(int index)
        {
            object returnObj = null;

            if (m_CurrentDeviceObject != null && index >= 0)
            {
                if (index == 0)
                {
                    if (m_CurrentDeviceObject.NetWorkList != null && m_CurrentDeviceObject.NetWorkList.Length > 0)
                    {
                        returnObj = m_CurrentDeviceObject.NetWorkList[0];
                    }
                }
            }

            return returnObj;
        }

        public override void Finished(Action<bool> action)
        {

            // Status view is read-only, so finishing just reports success.
            if (m_IsStatusView)
            {
                if (action != null)
                {
                    action(true);
                }
                return;
            }
            // The page shown when Finished is called is validated with its own parameter object.
            // If ExitPage rejects it, false is reported and nothing is written.
            if (m_mainControlList.Count > m_wizardCtrl.SelectedIndex)
            {
                if (!m_mainControlList[m_wizardCtrl.SelectedIndex].ExitPage(GetWizardParameters(m_wizardCtrl.SelectedIndex)))
                {
                    if (action != null)
                    {
                        action(false);
                    }
                    return;
                }
            }
            // No name check, port check or result dialog happens here; the write result goes
            // straight to the action.
            LanraBex.Windows.Common.DeviceSettingManager.Singleton.SetDeviceDetailInfo(m_CurrentDeviceObject, (result) =>
                {
                    if (action != null)
                    {
                        action(result);
                    }
                });
        }

    }
}
