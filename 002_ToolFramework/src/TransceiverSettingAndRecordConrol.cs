using System.Windows;
using System.Windows.Controls.Primitives;

namespace Tool.Framework
{
    /// <summary>
    /// 网络收发界面：与串口收发界面相同的设置、发送、记录区（多语言键即为本类名），
    /// 另外带着同一窗口的串口调试界面
    /// </summary>
    public class TransceiverSettingAndRecordConrol : SerialPortTransceiverConrol
    {
        public TransceiverSettingAndRecordConrol(FrameworkWindow mainWindow)
            : base(mainWindow)
        {
        }

        private SerialPortTransceiverConrol m_SerialPortDebugCtrl;

        /// <summary>
        /// 同一窗口里的串口调试界面，显示在网络界面旁边（左右各半）
        /// </summary>
        public SerialPortTransceiverConrol SerialPortDebugCtrl
        {
            get { return m_SerialPortDebugCtrl; }
            set
            {
                m_SerialPortDebugCtrl = value;
                UIElement networkContent = (UIElement)Content;
                UniformGrid panel = new UniformGrid() { Columns = 2 };
                Content = panel;
                panel.Children.Add(networkContent);
                panel.Children.Add(value);
            }
        }
    }
}
