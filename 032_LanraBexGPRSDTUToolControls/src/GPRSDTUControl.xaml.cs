/*
 * Shows the GPRS DTU tool's user control inside a framework window and opens a modal settings
 * dialog whenever that window raises its setting-click event. The subscription is made once in the
 * constructor and is skipped when no framework is passed, so a null framework gives a control with
 * no settings action.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using LanraBex.Windows;
using LanraBex.Windows.Controls;
using LanraBex.Windows.Controls.Editor;
using WelneTro;
using WelneTro.BaseService;
using LanraBex.GPRSDTUService.WSCommunication;
using LanraBex.GPRSDTUService.DTUCommunication;
using WelneTro.Communication;
using WelneTro.Utility.MultiLanguage;
using Tool.Framework;
using LanraBex.GPRSDTUService.Processing;

namespace LanraBex.GPRSDTUTool.Controls
{
    /// <summary>
    /// GPRSDTUControl.xaml 的交互逻辑
    /// </summary>
    public partial class GPRSDTUControl : UserControl
    {
        private FrameworkWindow m_Framework;

        public GPRSDTUControl(FrameworkWindow framework)
        {
            InitializeComponent();
            m_Framework = framework;
            if (m_Framework != null)
            {
                m_Framework.SettingClick += new EventHandler<EventArgs>(m_Framework_SettingClick);
            }
        }

        void m_Framework_SettingClick(object sender, EventArgs e)
        {
            // A new dialog is created on each click, so this control keeps no settings dialog
            // state between clicks.
            SettingDialog sDlg = new SettingDialog();
            sDlg.ShowDialog(null, false, false);
        }
    }
}
