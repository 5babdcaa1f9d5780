/*
 * Edits a serial port's list of preset commands and their timeout as one page of a wizard.
 * EnterPage copies the timeout and command strings from a ComPresetCommandInfo into an observable
 * collection that the dgvCommand grid displays. The add and delete buttons change that collection.
 * ExitPage checks the timeout text and every row, and only when all checks pass does it write the
 * values back into a ComPresetCommandInfo. Until EnterPage has run once, the m_IsLoaded flag makes
 * ExitPage skip all of this.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections.ObjectModel;
using LanraBex.Entity;


namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// PresetCommandPage.xaml 的交互逻辑
    /// </summary>
    public partial class PresetCommandPage : UserControl, IWizardContent
    {
        /// <summary>
        /// 预置命令集合
        /// </summary>
        ObservableCollection<PresetCommandInfo> m_PresetCommandInfoList = new ObservableCollection<PresetCommandInfo>();
        /// <summary>
        /// 预置命令对象
        /// </summary>
        ComPresetCommandInfo m_CommandInfo = new ComPresetCommandInfo();
        /// <summary>
        /// 是加载
        /// </summary>
        bool m_IsLoaded=false;
        /// <summary>
        /// 设备型号
        /// </summary>
        int m_ModelId = 0;

        /// <summary>
        /// 超时时间 
        /// </summary>
        public uint TimeOut
        {
            get { return (uint)GetValue(TimeOutProperty); }
            set { SetValue(TimeOutProperty, value); }
        }

        // Using a DependencyProperty as the backing store for TimeOut.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TimeOutProperty =
            DependencyProperty.Register("TimeOut", typeof(uint), typeof(PresetCommandPage), new PropertyMetadata((uint)2000));


        string m_WizardContentTitle = "";
        /// <summary>
        /// 向导页标题
        /// </summary>
        public string WizardContentTitle
        {
            get
            {
                return m_WizardContentTitle;
            }
            set
            {
                m_WizardContentTitle = value;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public PresetCommandPage(int modelId)
        {
            InitializeComponent();
            m_ModelId = modelId;
            dgvCommand.ItemsSource = m_PresetCommandInfoList; 
        }
        /// <summary>
        /// 进入页面
        /// </summary>
        /// <param name="initiator">赋值初始者</param>
        /// <returns>进入页面是否成功</returns>
        public bool EnterPage(object initiator)
        {
            m_IsLoaded = true;
            // The rows are dropped before the type check. A non-ComPresetCommandInfo initiator
            // therefore leaves an empty grid, while m_CommandInfo and TimeOut keep their earlier
            // values.
            m_PresetCommandInfoList.Clear();
            ComPresetCommandInfo info = initiator as ComPresetCommandInfo;
            if (info != null)
            {
                m_CommandInfo = info;
                TimeOut = info.TimeOut;
                if (info.CommandList != null)
                {
                    // Each stored string becomes one row in the same order, so ExitPage writes the
                    // commands back in that order.
                    foreach (string item in info.CommandList)
                    {
                        PresetCommandInfo preInfo = new PresetCommandInfo();
                        preInfo.Command = item;
                        m_PresetCommandInfoList.Add(preInfo);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 离开页面
        /// </summary>
        /// <param name="dataAccepter">数据接收者</param>
        /// <returns>离开页面是否成功</returns>
        public bool ExitPage(object dataAccepter)
        {
            if (!m_IsLoaded)
            {
                return true;
            }
            // The timeout is read from the text box, not from the TimeOut property. Text such as
            // "abc", "-5" or "0" fails here and keeps the user on the page.
            uint tout = 0;
            if (!uint.TryParse(txtTimeOut.Text, out tout) || tout<=0)
            {
                UiMessageBox.ShowDialog("超时时间输入不正确(范围1~4294967295)");
                return false;
            }
            // This is the same 30-row ceiling that btnAdd_Click enforces. The page title is
            // prefixed so the message names which page is over the limit.
            if (m_PresetCommandInfoList.Count > 30)
            {
                UiMessageBox.ShowDialog( m_WizardContentTitle + "预置命令超额!");
                return false;
            }
            foreach (PresetCommandInfo item in m_PresetCommandInfoList)
            {
                if (item.Command == "")
                {
                    UiMessageBox.ShowDialog( "预置命令不能为空!");
                    return false;
                }
                // A null result from StringCommandToBytes marks text it cannot convert. The
                // 25-byte limit below measures this byte array, not the length of the text.
                byte []bytes= ComPresetCommandInfo.StringCommandToBytes(item.Command);
                if (bytes == null)
                {
                    UiMessageBox.ShowDialog("预置命令输入不正确!");
                    return false;
                }
                if (m_ModelId == 4688 ||
                    m_ModelId == 4098 || 
                    m_ModelId == 4099 ||
                    m_ModelId == 4356)
                {
                    if (bytes.Length > 25)
                    {
                        UiMessageBox.ShowDialog("预置命令最多只支持25字节!");
                        return false;
                    }
                }
            }
            // Reached only after every row has passed, so a failed check never leaves dataAccepter
            // half-updated. A new list replaces any earlier CommandList instead of appending to
            // it.
            ComPresetCommandInfo info = dataAccepter as ComPresetCommandInfo;
            if (info != null)
            {
                info.TimeOut = tout;
                info.CommandList = new System.Collections.Generic.List<string>();
                foreach (PresetCommandInfo item in m_PresetCommandInfoList)
                {
                    info.CommandList.Add(item.Command);
                }
            }
            return true;
        }
        /// <summary>
        /// 添加命令响应函数
        /// </summary>
        /// <param name="sender">传输传递者</param>
        /// <param name="e">路由事件参数</param>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Refuses the 31st row, so the grid cannot grow beyond what ExitPage accepts.
            if (m_PresetCommandInfoList.Count >= 30)
            {
                MessageBox.Show("每个串口最多只能添加30个预置命令!");
                return;
            }
            m_PresetCommandInfoList.Add(new PresetCommandInfo());
        }
        /// <summary>
        /// 删除命令响应函数
        /// </summary>
        /// <param name="sender">传输传递者</param>
        /// <param name="e">路由事件参数</param>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied into a separate list first, so the later removals, which
            // change SelectedItems, do not alter a collection being enumerated. Selected items
            // that are not PresetCommandInfo are skipped.
            List<PresetCommandInfo> deleteList = new List<PresetCommandInfo>();
            if (dgvCommand.SelectedItems != null)
            {
                foreach (object item in dgvCommand.SelectedItems)
                {
                    PresetCommandInfo info = item as PresetCommandInfo;
                    if (info != null)
                    {
                        deleteList.Add(info);
                    }
                }
            }
            if (deleteList.Count == 0)
            {
                UiMessageBox.ShowDialog( "请选择需要删除的预置命令!");
                return;
            }
            // Rows are removed inside the callback, and only on Yes. Any other answer leaves them
            // in place.
            UiMessageBox.ShowDialog( "是否删除选择的预置命令?","提示",UiMessageButtons.YesNO, delegate(DialogResult result) {
                if (result == DialogResult.Yes)
                {
                    foreach (PresetCommandInfo item in deleteList)
                    {
                        m_PresetCommandInfoList.Remove(item);
                    }
                }
            });
        }
    }
}
