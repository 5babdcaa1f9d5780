/*
 * Edits one device's settings through a single network-parameters page, and lets the user import
 * or export the device's settings as XML files. The constructor stores the device and adds the
 * page. GetWizardParameters turns a page index into the data that page receives in EnterPage and
 * ExitPage, and import reuses it to refresh every page. Finished first lets the selected page
 * accept or reject its input through ExitPage. It then asks DeviceSettingManager to apply the
 * device details and pumps UI events until the callback reports the outcome.
 */
using LanraBex.Windows.Common;
using LanraBex.Windows.Controls;
using Microsoft.Win32;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Entity;

namespace LanraBex.Windows
{
    /// <summary>
    /// M208器件设置界面
    /// </summary>
    public class BaseM208SettingWindow : BaseSettingWindow
    {
        /// <summary>
        /// Device being edited. While it is null, import and export do nothing and
        /// GetWizardParameters returns null for every index.
        /// </summary>
        private BaseDeviceObject m_CurrentDeviceObject;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="obj">器件对象</param>
        public BaseM208SettingWindow(BaseDeviceObject obj)
        {
            this.m_CurrentDeviceObject = obj;
            this.Height += 20;
            M208NetWorkInfoPage second = new M208NetWorkInfoPage(false);
            second.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("设备参数设置", typeof(M208NetWorkInfoPage));
            this.AddContentControl(second);
        }

        /// <summary>
        /// 由派生类实现，根据index值获取对应页面所需的参数
        /// </summary>
        /// <param name="index">向导页的索引值</param>
        /// <returns>页面所需的参数</returns>
        public override object GetWizardParameters(int index)
        {
            // Only page 0 gets data, namely the first NetWorkList entry; a device with two entries
            // still hands page 0 only element [0]. A null device, a negative or other index, and a
            // null or empty list all give null.
            object parameters = null;
            if (m_CurrentDeviceObject != null && index >= 0)
            {
                if (index == 0)
                {
                    if (m_CurrentDeviceObject.NetWorkList != null && m_CurrentDeviceObject.NetWorkList.Length > 0)
                    {
                        parameters = m_CurrentDeviceObject.NetWorkList[0];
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
                    // Only after a successful import is every page re-entered, with parameters
                    // rebuilt from the device object, so the pages redisplay its values; on
                    // failure the pages keep what they showed and the importer's message is
                    // appended to the error text.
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
        /// 单击完成时，由派生类调用此基类方法检查当前页是否符合退出条件，如果符合，则执行向导完成的操作
        /// </summary>
        /// <returns>当前页是否符合退出条件</returns>
        public override bool Finished()
        {
            // The selected page validates only when SelectedIndex is inside the page list. If its
            // ExitPage returns false the window reports not finished and nothing is sent to the
            // device.
            if ((this.m_mainControlList.Count > this.m_wizardCtrl.SelectedIndex)
                && !this.m_mainControlList[this.m_wizardCtrl.SelectedIndex].ExitPage(GetWizardParameters(this.m_wizardCtrl.SelectedIndex)))
            {
                return false;
            }
            bool returnResult = false;
            // isWait is cleared and returnResult filled by the SetDeviceDetailInfo callback; the
            // loop below keeps pumping UI events through DoEvents so the window stays responsive
            // while Finished waits for that result.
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
