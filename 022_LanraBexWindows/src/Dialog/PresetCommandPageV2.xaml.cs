/*
 * Edits a list of preset commands and a timeout as one wizard page. EnterPage copies the timeout
 * and command items from a ComPresetCommandInfoV2 into an observable list that backs the grid. The
 * Add and Delete buttons change that list, and grid edits change the items through
 * PresetCommandInfoV2's change notifications. ExitPage validates the timeout and every command,
 * then writes both back into the accepter object. CommandTypeConverter turns a bound value into a
 * bool by comparing it with the converter parameter.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using WelneTro.Utility.MultiLanguage;
using System.Windows.Data;
using LanraBex.Windows.Controls;
using LanraBex.Helper;

namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// PresetCommandPageV2.xaml 的交互逻辑
    /// </summary>
    public partial class PresetCommandPageV2 : UserControl, IWizardContent
    {
        /// <summary>
        /// Set by EnterPage. While it is false, ExitPage returns true without validating or writing
        /// anything, so a page that was never entered leaves the accepter untouched.
        /// </summary>
        private bool m_IsLoaded;
        private int m_ModelId;
        /// <summary>
        /// The default of 2000 holds until EnterPage copies the timeout from an initiator.
        /// </summary>
        public static readonly DependencyProperty TimeOutProperty = DependencyProperty.Register(
      "TimeOut",
      typeof(uint),
      typeof(PresetCommandPageV2),
      new PropertyMetadata((uint)2000));

        public uint TimeOut
        {
            get
            {
                return (uint)this.GetValue(TimeOutProperty);
            }
            set
            {
                this.SetValue(TimeOutProperty, value);
            }
        }
        /// <summary>
        /// Holds the same item objects as the initiator's CommandList, so grid edits change those
        /// objects directly, even when ExitPage later refuses to leave the page.
        /// </summary>
        private ObservableCollection<PresetCommandInfoV2> m_PresetCommandInfoList = new ObservableCollection<PresetCommandInfoV2>();
        private ComPresetCommandInfoV2 m_CommandInfo = new ComPresetCommandInfoV2();
        private string m_WizardContentTitle = "";
        public PresetCommandPageV2(int modelId)
        {
            InitializeComponent();


            m_ModelId = modelId;
            // Bound once here. Later Clear and Add calls on this same collection reach the grid
            // through its change notifications, so the field is never replaced.
            dgvCommand.ItemsSource = m_PresetCommandInfoList;

            Init();
        }
        private void Init()
        {
            // Choices for the command-type column. ExitPage treats type 1 as the text type whose
            // characters must all be below 128.
            List<KeyValuePair<int, string>> listCommandType = new List<KeyValuePair<int, string>>();
            listCommandType.Add(new KeyValuePair<int, string>(0, "HEX"));
            listCommandType.Add(new KeyValuePair<int, string>(1, "ASCII"));
            columnCommandType.ItemsSource = listCommandType;
        }
        #region IWizardContent 成员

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
        /// Always returns true. The list is cleared first so that entering the page again does not
        /// duplicate items. A null or differently typed initiator leaves the list empty and the
        /// timeout unchanged.
        /// </summary>
        public bool EnterPage(object initiator)
        {
            m_IsLoaded = true;

            m_PresetCommandInfoList.Clear();
            ComPresetCommandInfoV2 info = initiator as ComPresetCommandInfoV2;
            if (info != null)
            {
                m_CommandInfo = info;
                this.TimeOut = info.TimeOut;
                if (info.CommandList != null)
                {
                    foreach (PresetCommandInfoV2 item in info.CommandList)
                    {
                        m_PresetCommandInfoList.Add(item);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The checks run in order, and the first failure shows a message and returns false, which
        /// keeps the wizard on this page. For a uint, timeout &lt;= 0 means exactly 0: "0" parses
        /// but is refused, while "-5" or "4294967296" fail TryParse.
        /// </summary>
        public bool ExitPage(object dataAccepter)
        {
            if (!m_IsLoaded)
                return true;

            uint timeout = 0;
            if (!uint.TryParse(txtTimeOut.Text, out timeout) || timeout <= 0)
            {
                UiMessageBox.ShowDialog("超时时间输入不正确(范围1~4294967295)");
                return false;
            }
            // Repeats the 30-item cap that btnAdd_Click enforces while adding.
            if (m_PresetCommandInfoList.Count > 30)
            {
                UiMessageBox.ShowDialog(this.m_WizardContentTitle + "预置命令超额!");
                return false;
            }
            for (int i = 0; i < m_PresetCommandInfoList.Count; i++)
            {
                // Only the empty string is refused here. Whitespace-only text goes on to the
                // conversion step.
                if (m_PresetCommandInfoList[i].Command == "")
                {
                    UiMessageBox.ShowDialog("预置命令不能为空!");
                    return false;
                }
                // For type 1, every character code must be below 128. For example, "AT+X" passes,
                // but "é" (code 233) fails.
                if (m_PresetCommandInfoList[i].CommandType == 1)
                {
                    for (int j = 0; j < m_PresetCommandInfoList[i].Command.Length; j++)
                    {
                        if (m_PresetCommandInfoList[i].Command[j] >= 128)
                        {
                            UiMessageBox.ShowDialog("预置命令不支持非ASCII字符!");
                            return false;
                        }
                    }
                }
                // A null result means the text could not be converted for its type. Otherwise the
                // converted byte count, not the character count, is limited to 25.
                byte[] data = ComPresetCommandInfoV2.StringCommandToBytes(m_PresetCommandInfoList[i].Command, m_PresetCommandInfoList[i].CommandType);
                if (data == null)
                {
                    UiMessageBox.ShowDialog("预置命令输入不正确!");
                    return false;
                }
                if (data.Length > 25)
                {
                    UiMessageBox.ShowDialog("预置命令最多只支持25字节!");
                    return false;
                }
            }

            // Reached only after every item has passed. CommandList gets a new list holding the
            // same item objects. An accepter of another type gets nothing, but the method still
            // returns true.
            ComPresetCommandInfoV2 info = dataAccepter as ComPresetCommandInfoV2;
            if (info != null)
            {
                info.TimeOut = timeout;
                info.CommandList = new List<PresetCommandInfoV2>();
                foreach (PresetCommandInfoV2 item in m_PresetCommandInfoList)
                {
                    info.CommandList.Add(item);
                }
            }
            return true;
        }

        #endregion

        /// <summary>
        /// A new item starts with type 0 and empty text, so ExitPage refuses it until text is
        /// entered.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (m_PresetCommandInfoList.Count >= 30)
            {
                MessageBox.Show("每个串口最多只能添加30个预置命令!");
                return;
            }
            PresetCommandInfoV2 info = new PresetCommandInfoV2();
            m_PresetCommandInfoList.Add(info);
        }

        /// <summary>
        /// The selection is copied before the confirmation prompt. Removal happens only in the
        /// callback after a Yes answer, and it iterates the copy rather than the grid's
        /// SelectedItems, which shrink as items leave the collection.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            List<PresetCommandInfoV2> deleteList = new List<PresetCommandInfoV2>();
            if (dgvCommand.SelectedItems != null)
            {
                foreach (object item in dgvCommand.SelectedItems)
                {
                    PresetCommandInfoV2 info = item as PresetCommandInfoV2;
                    if (info != null)
                    {
                        deleteList.Add(info);
                    }
                }
            }
            if (deleteList.Count == 0)
            {
                UiMessageBox.ShowDialog("请选择需要删除的预置命令!");
                return;
            }
            UiMessageBox.ShowDialog("是否删除选择的预置命令?", "提示", UiMessageButtons.YesNO, (result) =>
            {
                if (result == DialogResult.Yes)
                {
                    foreach (PresetCommandInfoV2 item in deleteList)
                    {
                        m_PresetCommandInfoList.Remove(item);
                    }
                }
            });
        }
    }

    /// <summary>
    /// Row item for the grid. Each setter raises PropertyChanged on every assignment, even when the
    /// value is unchanged.
    /// </summary>
    public class PresetCommandInfoV2:System.ComponentModel.INotifyPropertyChanged
    {
        private int m_CommandType;
        public int CommandType
        {
            get
            {
                return m_CommandType;
            }
            set
            {
                m_CommandType = value;
                OnPropertyChanged("CommandType");
            }
        }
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
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }

    public class CommandTypeConverter : IValueConverter
    {
        /// <summary>
        /// Compares the string forms: value 1 with parameter "1" gives true, and a null value or
        /// parameter gives false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool returnValue = false;
            if (value != null && parameter != null && value.ToString() == parameter.ToString())
            {
                returnValue = true;
            }

            return returnValue;
        }


        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns false for any input.
            return false;
        }
    }
}
