/*
 * Writes the window's network and serial settings to an XML file the user picks. The network
 * values come from the first page in m_mainControlList, and the socket, COM and port-increase
 * values come from the second. ImportAndExportManager does the writing, and any error text it
 * returns is shown.
 */
using System;
using System.Windows;
using LanraBex.Entity;
using LanraBex.Windows.Controls;
using LanraBex.Windows.Common;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows
{
  public partial class BaseBatchComSettingWindow
  {
    public override void ExportConfig()
    {
      Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
      saveFileDialog.Filter = MultiLanguageHelper.GetMultiLanguage(
        "BaseComSettingWindow.ConfigFile",
        typeof(BaseComSettingWindow)) + "|*.xml";
      if (saveFileDialog.ShowDialog() == true)
      {
        string text = "";
        NetWorkParameters networkConfig = new NetWorkParameters();
        BaseBatchNetWorkSettingPage networkPage
          = this.m_mainControlList[0] as BaseBatchNetWorkSettingPage;
        // Declared dynamic, so its members are looked up at runtime whatever the page's actual
        // type.
        dynamic comPage = this.m_mainControlList[1];
        // If either page check fails, networkConfig keeps its default values and the export still
        // runs.
        if (networkPage != null && comPage != null)
        {
          // The flag is stored inverted: a true UseStaticIP becomes 0, and a false one becomes 1.
          networkConfig.UseStaticIP = Convert.ToInt32(!networkPage.UseStaticIP);
          networkConfig.IPAddr = networkPage.IPAddr;
          networkConfig.IPNetMask = networkPage.IPNetMask;
          networkConfig.IPGateway = networkPage.IPGateway;
          networkConfig.IPDnsServer = networkPage.IPDnsServer;
          networkConfig.LowerDeviceCom = networkPage.LowerDeviceCom;
        }

        if (!ImportAndExportManager.Singleton.ExportBatchComSettingCinfig(
            saveFileDialog.FileName,
            networkConfig,
            comPage.CurrentSocketInfo,
            comPage.CurrentComInfo,
            comPage.IsLocalPortIncrease,
            comPage.IsPeerPortIncrease,
            out text))
        {
          // The localized failure message is followed directly by the detail text the exporter
          // returned.
          UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage(
            "BaseComSettingWindow.ExportFailed",
            typeof(BaseComSettingWindow)) + text,
            (UiMessageBox.OKAndCanelEvenTreatment)null);
        }
      }
    }

    /// <summary>
    /// Adds nothing and simply returns the base class result.
    /// </summary>
    public override object GetWizardParameters(int index)
    {
      return base.GetWizardParameters(index);
    }
  }
}
