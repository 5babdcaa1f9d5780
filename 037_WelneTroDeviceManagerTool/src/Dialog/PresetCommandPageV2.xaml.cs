/*
 * Wizard page that edits one serial port's preset commands in a grid, where each row is a
 * PresetCommandInfoV2 holding a hex or ASCII type and its text. EnterPage loads a
 * ComPresetCommandInfoV2 into the bound collection and the interval. ExitPage checks the interval
 * and every row, and writes them back into the record it is given only when all checks pass. The
 * add button refuses a row beyond 30, the number of slots the device record holds, and the delete
 * button removes the selected rows after the user confirms.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WelneTro;
using LanraBex.Windows;
using System.Collections.ObjectModel;
using LanraBex.Entity;

namespace WelneTro.DeviceManagerTool.Dialog
{
    public partial class PresetCommandPageV2 : UserControl, IWizardContent
    {
        public uint TimeOut
        {
            get { return (uint)GetValue(TimeOutProperty); }
            set { SetValue(TimeOutProperty, value); }
        }
        /// <summary>
        /// The default of 2000 matches the default interval of a new ComPresetCommandInfoV2.
        /// </summary>
        public static readonly DependencyProperty TimeOutProperty =
            DependencyProperty.Register("TimeOut", typeof(uint), typeof(PresetCommandPageV2), new PropertyMetadata((uint)2000));

        /// <summary>
        /// Stays false until EnterPage runs; before that, ExitPage skips every check and leaves the
        /// record untouched.
        /// </summary>
        private bool m_IsLoaded = false;
        private int m_ModelId = 0;
        /// <summary>
        /// Grid source. It holds the same command objects as the entered record, so edits in the
        /// grid change those objects directly.
        /// </summary>
        private ObservableCollection<PresetCommandInfoV2> m_PresetCommandInfoList = new ObservableCollection<PresetCommandInfoV2>();
        private ComPresetCommandInfoV2 m_CommandInfo = new ComPresetCommandInfoV2();
        public PresetCommandPageV2(int modelId)
        {
            InitializeComponent();
            m_ModelId = modelId;
            this.dgvCommand.ItemsSource = m_PresetCommandInfoList;
            Init();
        }

        private void Init()
        {
            List<KeyValuePair<int, string>> typeList = new List<KeyValuePair<int, string>>();
            // Each combo entry pairs the enum value, as an int, with its description, so the cell
            // stores an int CommandType.
            typeList.Add(new KeyValuePair<int, string>((int)PackType.HEX, EnumHelper.GetEnumDesc(PackType.HEX)));
            typeList.Add(new KeyValuePair<int, string>((int)PackType.ASCII, EnumHelper.GetEnumDesc(PackType.ASCII)));
            columnCommandType.ItemsSource = typeList;
        }

        private string m_WizardContentTitle = "";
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

        public bool EnterPage(object initiator)
        {
            m_IsLoaded = true;
            // The grid is cleared first, so entering the page again does not duplicate rows. An
            // initiator that is not a ComPresetCommandInfoV2 leaves the grid empty and the
            // interval unchanged.
            m_PresetCommandInfoList.Clear();
            ComPresetCommandInfoV2 cmdInfo = initiator as ComPresetCommandInfoV2;
            if (cmdInfo != null)
            {
                m_CommandInfo = cmdInfo;
                this.TimeOut = cmdInfo.TimeOut;
                if (cmdInfo.CommandList != null)
                {
                    foreach (PresetCommandInfoV2 cmd in cmdInfo.CommandList)
                    {
                        m_PresetCommandInfoList.Add(cmd);
                    }
                }
            }
            return true;
        }

        public bool ExitPage(object dataAccepter)
        {
            if (!m_IsLoaded)
            {
                return true;
            }
            uint timeOut = 0;
            // The interval is read from the text box, not from the TimeOut property. Because the
            // value is unsigned, the <= 0 test rejects only 0, and text such as "-5" already fails
            // the parse.
            if (!uint.TryParse(this.txtTimeOut.Text, out timeOut)
                || timeOut <= 0)
            {
                UiMessageBox.ShowDialog("超时时间输入不正确(范围1~4294967295)", null);
                return false;
            }
            if (m_PresetCommandInfoList.Count > 30)
            {
                UiMessageBox.ShowDialog(m_WizardContentTitle + "预置命令超额!", null);
                return false;
            }
            // The rows are checked in order, and the first failure stops with its own message.
            foreach (PresetCommandInfoV2 cmd in m_PresetCommandInfoList)
            {
                if (cmd.Command == "")
                {
                    UiMessageBox.ShowDialog("预置命令不能为空!", null);
                    return false;
                }
                if (cmd.CommandType == (int)PackType.ASCII)
                {
                    // Characters of 128 and above are refused for the ASCII type, so the GBK
                    // encoding gives one byte per character and the 25-byte limit means 25
                    // characters.
                    for (int x = 0; x < cmd.Command.Length; x++)
                    {
                        if (cmd.Command[x] >= 128)
                        {
                            UiMessageBox.ShowDialog("预置命令不支持非ASCII字符!", null);
                            return false;
                        }
                    }
                }
                // Converting here catches bad input, such as the odd hex digit count in "0D 0",
                // before it is saved.
                byte[] bs = ComPresetCommandInfoV2.StringCommandToBytes(cmd.Command, cmd.CommandType);
                if (bs == null)
                {
                    UiMessageBox.ShowDialog("预置命令输入不正确!", null);
                    return false;
                }
                // 25 bytes is below the 40-byte slot that ToBytes writes, so a command that passes
                // here is never cut short there.
                if (bs.Length > 25)
                {
                    UiMessageBox.ShowDialog("预置命令最多只支持25字节!", null);
                    return false;
                }
            }

            ComPresetCommandInfoV2 cmdInfo = dataAccepter as ComPresetCommandInfoV2;
            if (cmdInfo != null)
            {
                cmdInfo.TimeOut = timeOut;
                // The record gets a new list holding the same row objects, so rows deleted in the
                // grid also drop out of the record.
                cmdInfo.CommandList = new List<PresetCommandInfoV2>();
                foreach (PresetCommandInfoV2 cmd in m_PresetCommandInfoList)
                {
                    cmdInfo.CommandList.Add(cmd);
                }
            }
            return true;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // 30 rows matches the 30 slots written for each port.
            if (this.m_PresetCommandInfoList.Count >= 30)
            {
                MessageBox.Show("每个串口最多只能添加30个预置命令!");
                return;
            }
            this.m_PresetCommandInfoList.Add(new PresetCommandInfoV2());
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // The selected rows are copied to a separate list first, because removing rows from
            // the source changes SelectedItems during the loop.
            List<PresetCommandInfoV2> deleteList = new List<PresetCommandInfoV2>();
            if (this.dgvCommand.SelectedItems != null)
            {
                foreach (object obj in this.dgvCommand.SelectedItems)
                {
                    PresetCommandInfoV2 cmd = obj as PresetCommandInfoV2;
                    if (cmd != null)
                    {
                        deleteList.Add(cmd);
                    }
                }
            }
            if (deleteList.Count == 0)
            {
                UiMessageBox.ShowDialog("请选择需要删除的预置命令!", null);
                return;
            }
            // Rows are removed only if the user confirms with OK.
            UiMessageBox.ShowDialog("是否删除选择的预置命令?", "提示", UiMessageButtons.OKCancel, (result) =>
            {
                if (result == DialogResult.OK)
                {
                    foreach (PresetCommandInfoV2 cmd in deleteList)
                    {
                        m_PresetCommandInfoList.Remove(cmd);
                    }
                }
            });
        }
    }

    /// <summary>
    /// The default CommandType of 0 takes the hex branch of StringCommandToBytes, and the empty
    /// default Command makes a new row fail ExitPage until text is entered.
    /// </summary>
    public class PresetCommandInfoV2 : BasePropertyChangedNotifier
    {
        private int m_CommandType;
        /// <summary>
        /// 命令类型(0 16进制；1 字符串)
        /// </summary>
        public int CommandType
        {
            get { return m_CommandType; }
            set
            {
                m_CommandType = value;
                this.OnPropertyChanged("CommandType");
            }
        }
        private string m_Command = ""; //命令(25字节)
        /// <summary>
        /// 命令(25字节)
        /// </summary>
        public string Command
        {
            get { return m_Command; }
            set
            {
                m_Command = value;
                this.OnPropertyChanged("Command");
            }
        }
    }
}
