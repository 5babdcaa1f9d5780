/*
 * A popup hint closes itself about ten seconds after each opening. Its "don't show again" checkbox
 * clears SystemSettingDialog's shared menu-tooltip flag, saves the flag to Config\SystemConfig.xml
 * under the application base directory, and closes the popup. SaveConfig holds
 * SystemSettingDialog's config lock while it either updates the existing file or writes a new one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Xml.Linq;
using System.IO;

namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// ToolTipDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ToolTipDialog : Popup
    {
        /// <summary>
        /// 加载时间
        /// </summary>
        private DateTime m_LoadTime = DateTime.Now;
        /// <summary>
        /// 定时器
        /// </summary>
        private DispatcherTimer m_Timer;

        /// <summary>
        /// 构造函数
        /// </summary>
        public ToolTipDialog()
        {
            InitializeComponent();
            this.Opened += ToolTipDialog_Opened;
        }

        /// <summary>
        /// Each opening resets the start time and creates a fresh timer. Every one-second tick
        /// stops the timer, closes the popup once 10 seconds have passed since opening, and
        /// otherwise restarts it. Opened at t=0, ticks 1 to 9 restart, and the tick near 10 seconds
        /// closes.
        /// </summary>
        void ToolTipDialog_Opened(object sender, EventArgs e)
        {
            m_LoadTime = DateTime.Now;
            m_Timer = new DispatcherTimer();
            m_Timer.Interval = TimeSpan.FromMilliseconds(1000);
            m_Timer.Tick += (obj, args) =>
            {
                m_Timer.Stop();
                TimeSpan span = DateTime.Now - m_LoadTime;
                if (span.TotalSeconds >= 10)
                {
                    this.IsOpen = false;
                }
                else
                {
                    m_Timer.Start();
                }
            };
            m_Timer.Start();
        }

        /// <summary>
        /// 不再显示复选框点击事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The flag is cleared before SaveConfig runs, so the value written to the file is
            // False.
            SystemSettingDialog.s_IsShowMenuToolTip = false;
            SaveConfig();
            this.IsOpen = false;
        }

        /// <summary>
        /// 保存配置信息
        /// </summary>
        private void SaveConfig()
        {
            try
            {
                lock (SystemSettingDialog.s_SystemSettingConfigLock)
                {
                    string systemConfigPath = System.AppDomain.CurrentDomain.BaseDirectory + "Config\\SystemConfig.xml";
                    bool isSaved = false;
                    // If the file exists, the IsShowMenuToolTip element under the root is updated
                    // or appended. The file's attributes are reset to Normal, for example clearing
                    // read-only, so the delete can succeed before the save. Any exception in this
                    // block leaves isSaved false.
                    if (System.IO.File.Exists(systemConfigPath))
                    {
                        try
                        {
                            XElement xml = XElement.Load(systemConfigPath);
                            XElement el = xml.Element("IsShowMenuToolTip");
                            if (el != null)
                            {
                                el.Value = SystemSettingDialog.s_IsShowMenuToolTip.ToString();
                            }
                            else
                            {
                                el = new XElement("IsShowMenuToolTip");
                                el.Value = SystemSettingDialog.s_IsShowMenuToolTip.ToString();
                                xml.Add(el);
                            }
                            File.SetAttributes(systemConfigPath, FileAttributes.Normal);
                            File.Delete(systemConfigPath);
                            xml.Save(systemConfigPath);
                            isSaved = true;
                        }
                        catch
                        {
                        }
                    }
                    // The fallback writes a new file containing only a Config root with this one
                    // element, so any other settings are replaced. The outer catch swallows any
                    // failure here as well.
                    if (!isSaved)
                    {
                        XDocument doc = new XDocument();
                        doc.Declaration = new XDeclaration("1.0", "utf-8", "yes");
                        XElement toolTip = new XElement("Config");
                        doc.Add(toolTip);

                        XElement ele = new XElement("IsShowMenuToolTip", SystemSettingDialog.s_IsShowMenuToolTip);
                        toolTip.Add(ele);

                        doc.Save(systemConfigPath);
                    }
                }
            }
            catch
            {
            }
        }
    }
}
