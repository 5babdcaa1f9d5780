/*
 * Popup dialog that lists upgrade file names for selection. OK requires a selected item, stores
 * its text in SelectedFileName and raises PageFinished, but sets no DialogResult, so closing after
 * OK is up to the subscriber. Cancel sets DialogResult to Cancel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LanraBex.Windows;

namespace LanraBex.GPRSDTUTool.Controls
{
    /// <summary>
    /// GPRS_DTU_UpgradePage.xaml 的交互逻辑
    /// </summary>
    public partial class GPRS_DTU_UpgradePage : BasePopupDialog
    {
        /// <summary>
        /// Stays empty until OK is pressed with an item selected.
        /// </summary>
        private String m_SelectedFileName = "";

        public GPRS_DTU_UpgradePage(List<String> fileNameList)
        {
            this.InitializeComponent();
            this.Header = "升级设备";
            this.Width = 400;
            this.Height = 300;

            this.lbUpgradeFileList.ItemsSource = fileNameList;
        }

        public String SelectedFileName { get { return m_SelectedFileName; } }

        /// <summary>
        /// 修改完成事件
        /// </summary>
        public event EventHandler<EventArgs> PageFinished;

        private void OnPageFinished()
        {
            if (PageFinished != null)
                PageFinished(this, new EventArgs());
        }        

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (this.lbUpgradeFileList.SelectedItem == null)
            {
                UiMessageBox.ShowDialog("请选择升级文件!");
                return;
            }
            // ToString of the selected item; with a string list this is the file name as listed.
            this.m_SelectedFileName = this.lbUpgradeFileList.SelectedItem.ToString();
            OnPageFinished();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = Windows.DialogResult.Cancel;
        }
    }
}
