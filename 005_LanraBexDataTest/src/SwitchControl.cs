using System.Windows.Controls;

namespace LanraBex.DataTest
{
    /// <summary>
    /// 设备开关面板：显示当前连接的DO（可控制）和DI（只读）开关
    /// </summary>
    public class SwitchControl : UserControl
    {
        /// <summary>
        /// DO开关面板
        /// </summary>
        private WrapPanel m_DOPanel = new WrapPanel();

        /// <summary>
        /// DI开关面板
        /// </summary>
        private WrapPanel m_DIPanel = new WrapPanel();

        public SwitchControl()
        {
            StackPanel panel = new StackPanel();
            panel.Children.Add(m_DOPanel);
            panel.Children.Add(m_DIPanel);
            this.Content = new ScrollViewer() { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        /// <summary>
        /// 当前显示开关的连接ID
        /// </summary>
        public int CurrentConnectId { get; set; }

        /// <summary>
        /// 添加DO开关，value为设备值
        /// </summary>
        public void AddDO(int connectId, int portNum, int value, bool isRebel)
        {
            DOControl ctrl = new DOControl(connectId, portNum, m_DOPanel.Children.Count + 1, isRebel);
            ctrl.DOValue = value;
            m_DOPanel.Children.Add(ctrl);
        }

        /// <summary>
        /// 添加DI开关，value为设备值（1为有信号）
        /// </summary>
        public void AddDI(int portNum, int value, bool isRebel)
        {
            DIControl ctrl = new DIControl(portNum, m_DIPanel.Children.Count + 1, isRebel);
            ctrl.DIValue = value == 1;
            m_DIPanel.Children.Add(ctrl);
        }

        /// <summary>
        /// 设备上报开关变化
        /// </summary>
        public void ChangedSwitchValue(int portNum, int value)
        {
            foreach (var item in m_DOPanel.Children)
            {
                DOControl ctrl = item as DOControl;
                if (ctrl != null && ctrl.PortNum == portNum)
                {
                    ctrl.DOValue = value;
                }
            }
            foreach (var item in m_DIPanel.Children)
            {
                DIControl ctrl = item as DIControl;
                if (ctrl != null && ctrl.PortNum == portNum)
                {
                    ctrl.DIValue = value == 1;
                }
            }
        }

        /// <summary>
        /// 清除所有开关
        /// </summary>
        public void ClearDIDO()
        {
            m_DOPanel.Children.Clear();
            m_DIPanel.Children.Clear();
            CurrentConnectId = 0;
        }

        /// <summary>
        /// 开关数量
        /// </summary>
        public int GetSwitchCount()
        {
            return m_DOPanel.Children.Count + m_DIPanel.Children.Count;
        }
    }
}
