/*
 * Wizard page for editing a list of preset commands and a timeout. EnterPage copies commands from
 * a ComPresetCommandInfo into editable rows. ExitPage checks the timeout text, the command count,
 * each command's format and, for some models, its byte length, and only then writes the result
 * into the accepter. The add and delete buttons edit the rows, with the same cap of 30 commands.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections.ObjectModel;
using LanraBex.Windows;
using LanraBex.Windows.UiDataGridViewControl;

namespace WelneTro.DeviceManagerTool.Dialog
{
    /// <summary>
    /// PresetCommandPage.xaml 的交互逻辑
    /// </summary>
    public partial class PresetCommandPage : UserControl, IWizardContent
    {
        /// <summary>
        /// Rows shown in dgvCommand, in the order they are saved.
        /// </summary>
        private ObservableCollection<PresetCommandInfo> m_PresetCommandInfoList = new ObservableCollection<PresetCommandInfo>();
        private ComPresetCommandInfo m_CommandInfo = new ComPresetCommandInfo();

        private string m_WizardContentTitle = "";
        /// <summary>
        /// Set by EnterPage; until then ExitPage neither validates nor saves.
        /// </summary>
        private bool m_IsLoaded = false;

        /// <summary>
        /// Chooses whether the 25-byte limit in ExitPage applies.
        /// </summary>
        private int m_ModelId = 0;

        public PresetCommandPage(int modelId)
        {
            this.InitializeComponent();

            m_ModelId = modelId;

            dgvCommand.ItemsSource = m_PresetCommandInfoList;
        }

        /// <summary>
        /// 向导单元名称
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
        /// 超时时间  
        /// </summary>
        public uint TimeOut
        {
            // Defaults to 2000 until EnterPage copies the incoming timeout.
            get { return (uint)GetValue(TimeOutProperty); }
            set { SetValue(TimeOutProperty, value); }
        }

        // Using a DependencyProperty as the backing store for TimeOut.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TimeOutProperty =
            DependencyProperty.Register("TimeOut", typeof(uint), typeof(PresetCommandPage), new PropertyMetadata((uint)2000));

        /// <summary>
        /// 进入面板
        /// </summary>
        /// <param name="initiator"></param>
        /// <returns></returns>
        public bool EnterPage(object initiator)
        {
            m_IsLoaded = true;
            // Cleared on every entry, so entering the page again does not duplicate rows.
            m_PresetCommandInfoList.Clear();

            // Any other initiator leaves the list empty and keeps the previous m_CommandInfo.
            var frameInfo = initiator as ComPresetCommandInfo;

            if (frameInfo != null)
            {
                m_CommandInfo = frameInfo;
                this.TimeOut = frameInfo.TimeOut;

                if (frameInfo.CommandList != null)
                {
                    foreach (var item in frameInfo.CommandList)
                    {
                        var frm = new PresetCommandInfo();
                        frm.Command = item;
                        m_PresetCommandInfoList.Add(frm);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 退出面板
        /// </summary>
        /// <param name="dataAccepter"></param>
        /// <returns></returns>
        public bool ExitPage(object dataAccepter)
        {
            //未加载时不保存
            if (!m_IsLoaded)
            {
                return true;
            }

            //超时时间判断
            uint tempTimeout = 0;
            // Reads the text box, not the TimeOut property. Since the value is unsigned, "<= 0"
            // only catches 0, while text like "-1" or "abc" fails the parse.
            if (!uint.TryParse(txtTimeOut.Text, out tempTimeout)
                || tempTimeout <= 0)
            {
                UiMessageBox.ShowDialog("超时时间输入不正确(范围1~4294967295)");
                return false;
            }

            //个数判断
            if (m_PresetCommandInfoList.Count > 30)
            {
                UiMessageBox.ShowDialog(m_WizardContentTitle + "预置命令超额!");
                return false;
            }

            // Commands are checked in order; the first failure shows a message and returns false,
            // and nothing is written to the accepter.
            foreach (var item in m_PresetCommandInfoList)
            {
                //非空判断
                if (item.Command == "")
                {
                    UiMessageBox.ShowDialog("预置命令不能为空!");
                    return false;
                }

                //格式判断
                var bytes = ComPresetCommandInfo.StringCommandToBytes(item.Command);

                // Null means the text could not be converted to bytes.
                if (bytes == null)
                {
                    UiMessageBox.ShowDialog("预置命令输入不正确!");
                    return false;
                }

                // The 25-byte cap applies only to these four model ids; other models have no byte
                // limit here.
                if (m_ModelId == 4688 || m_ModelId == 4098 || m_ModelId == 4099 || m_ModelId == 4356)
                {
                    if (bytes.Length > 25)
                    {
                        UiMessageBox.ShowDialog("预置命令最多只支持25字节!");
                        return false;
                    }
                }
            }

            // Reached only after every check passes. CommandList is replaced with a new list in
            // grid order. If the accepter is not a ComPresetCommandInfo, the method still returns
            // true without saving.
            var tempCommand = dataAccepter as ComPresetCommandInfo;
            if (tempCommand != null)
            {
                tempCommand.TimeOut = tempTimeout;

                tempCommand.CommandList = new List<string>();

                foreach (var item in m_PresetCommandInfoList)
                {
                    tempCommand.CommandList.Add(item.Command);
                }
            }

            return true;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Same limit of 30 that ExitPage enforces, so the button stops adding before the save
            // would be refused.
            if (m_PresetCommandInfoList.Count >= 30)
            {
                MessageBox.Show("每个串口最多只能添加30个预置命令!");
                return;
            }

            m_PresetCommandInfoList.Add(new PresetCommandInfo());
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied before the confirmation dialog because the rows are removed
            // later, inside its callback.
            var deleteList = new List<PresetCommandInfo>();

            if (dgvCommand.SelectedItems != null)
            {
                foreach (var item in dgvCommand.SelectedItems)
                {
                    var subCommand = item as PresetCommandInfo;

                    if (subCommand != null)
                    {
                        deleteList.Add(subCommand);
                    }
                }
            }

            if (deleteList.Count == 0)
            {
                UiMessageBox.ShowDialog("请选择需要删除的预置命令!");
                return;
            }

            UiMessageBox.ShowDialog("是否删除选择的预置命令?", "提示", UiMessageButtons.OKAndCancel,
                delegate(DialogResult result)
                {
                    // Only OK removes rows; Cancel keeps them all.
                    if (result == DialogResult.OK)
                    {
                        foreach (var item in deleteList)
                        {
                            m_PresetCommandInfoList.Remove(item);
                        }
                    }
                });
        }
    }

    /// <summary>
    /// Command raises a change notification so edits made in code show up in the grid.
    /// </summary>
    public class PresetCommandInfo : BasePropertyChangedNotifier
    {
        private string m_Command = "";
        public string Command
        {
            get
            {
                return m_Command;
            }
            set
            {
                m_Command = value;

                OnPropertyChanged("Command");
            }
        }
    }
}
