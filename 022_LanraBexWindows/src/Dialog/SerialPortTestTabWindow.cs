/*
 * Wraps a SerialPortTestControl as a tab window. It shows the control as its content, gives the
 * tab a fixed icon and a localized title, and renames the title to include the port number
 * whenever the control reports a new COM selection. Removing the tab closes the control's serial
 * port.
 */
using System;
using System.Windows.Media.Imaging;
using WelneTro.Utility.MultiLanguage;
using LanraBex.DataTest;

namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// VCom仿真串口包装窗体
    /// </summary>
    public class SerialPortTestTabWindow: BaseTabWindow
    {
        private SerialPortTestControl m_Ctrl = new SerialPortTestControl();
        /// <summary>
        /// TabWindow上的图标
        /// </summary>
        public override BitmapImage ItemImage
        {
            get
            {
                // Builds a new image from the Image folder beside the application on every read.
                // The setter ignores any assigned value.
                return new BitmapImage(new Uri("pack://siteoforigin:,,,/Image/SerialPort.png"));
            }
            set
            {

            }
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        public SerialPortTestTabWindow()
        {
            m_Ctrl = new SerialPortTestControl();
            this.Content = m_Ctrl; 
            WindowTitle = MultiLanguageHelper.GetMultiLanguage("SerialPortTestTabWindow.Header",this);
            m_Ctrl.ComSelecteChanged += new Action<string>(m_Ctrl_ComSelecteChanged);
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="selectedComName">选择的Com口名称</param>
        public SerialPortTestTabWindow(string selectedComName)
        {
            // Same wiring as the parameterless constructor, except that the control is created
            // with a preselected port name.
            m_Ctrl = new SerialPortTestControl(selectedComName);
            this.Content = m_Ctrl;
            WindowTitle = MultiLanguageHelper.GetMultiLanguage("SerialPortTestTabWindow.Header", this);
            m_Ctrl.ComSelecteChanged += new Action<string>(m_Ctrl_ComSelecteChanged);
        }

        /// <summary>
        /// 选择的COM改变事件处理
        /// </summary>
        /// <param name="obj"></param>
        void m_Ctrl_ComSelecteChanged(string obj)
        {
            // A null or empty name leaves the current title unchanged.
            if (!string.IsNullOrEmpty(obj))
            {
                // For "COM3", lowercasing gives "com3" and removing "com" leaves "3", so the title
                // becomes the localized Header, then "3", then the localized Tail.
                string tabheader=string.Format("{0}{1}{2}", MultiLanguageHelper.GetMultiLanguage("SerialPortTestTabWindow.Header", this), obj.ToLower().Replace("com", ""),MultiLanguageHelper.GetMultiLanguage("SerialPortTestTabWindow.Tail",this));
                WindowTitle = tabheader;
            }
        }

        public override void RemoveTabWindow()
        {
            // Releases the port held by the control when the tab is removed.
            m_Ctrl.CloseSerialPort();
        }
    }
}
