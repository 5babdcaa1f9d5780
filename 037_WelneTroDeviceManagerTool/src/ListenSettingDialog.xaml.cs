/*
 * Lets the user view and edit the ports the server listens on. The constructor builds a list of
 * ListenPortInfo rows from ServerCommunicationManager and binds it to the grid, with a localized
 * success or failure status for each port. Add, Delete and the focus handler change that list or
 * the selected row. OK checks every port and then passes the whole list to StartListenPorts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using LanraBex.Windows;
using WelneTro.Utility.MultiLanguage;
using System.ComponentModel;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// Interaction logic for ListenSettingDialog.xaml
    /// </summary>
    public partial class ListenSettingDialog : BasePopupDialog
    {
        /// <summary>
        /// Grid backing list; being observable, rows added or removed by the buttons appear without
        /// rebinding.
        /// </summary>
        ObservableCollection<ListenPortInfo> m_ListenPortInfoList = new ObservableCollection<ListenPortInfo>();
        public ListenSettingDialog()
        {
            InitializeComponent();

            this.Header = MultiLanguageHelper.GetMultiLanguage("Common.ListenSetting");
            this.dgvListenPortList.ItemsSource = m_ListenPortInfoList;
            List<Int32> listenPortList = ServerCommunicationManager.Single.GetListenPoints();
            if (listenPortList != null && listenPortList.Count > 0)
            {
                foreach (Int32 port in listenPortList)
                {
                    ListenPortInfo item = new ListenPortInfo();
                    item.Port = port;
                    // Status text is picked per port once, here; e.g. a port for which
                    // GetListenStatus returns false shows the ListenFailed text.
                    item.Status = ServerCommunicationManager.Single.GetListenStatus(port) ? MultiLanguageHelper.GetMultiLanguage("Common.ListenSucceed") : MultiLanguageHelper.GetMultiLanguage("Common.ListenFailed");
                    m_ListenPortInfoList.Add(item);
                }
            }
        }
        //验证只能输入数字
        private void passowrd_TextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            uint s1 = 0;
            // Only text parsing as an unsigned integer gets through; marking the event handled
            // drops the keystroke, so "8" is kept while "a" or "-" is discarded.
            if (uint.TryParse(e.Text, out s1))
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            List<Int32> list = new List<int>();
            foreach (ListenPortInfo item in m_ListenPortInfoList)
            {
                // Any port outside 1..65535 aborts the whole save; rows from Add start at Port 0,
                // so they fail here until a value is entered.
                if (item.Port < 1 || item.Port > 65535)
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ListenPortInvalid"));
                    return;  
                }
                // Duplicates are found against ports already collected, e.g. 8000, 9000, 8000
                // stops at the third row and nothing is sent.
                if (list.Contains(item.Port))
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ListenPortRepeat"));
                    return;
                }
                list.Add(item.Port);
            }
            // Only a list that passed every check reaches StartListenPorts; an empty grid skips
            // the loop and sends an empty list.
            if (ServerCommunicationManager.Single.StartListenPorts(list))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.SettingSucceed"), delegate (DialogResult dialogResult)
                {
                    // The dialog closes with OK only after the success message is dismissed; on
                    // failure it stays open.
                    this.DialogResult = LanraBex.Windows.DialogResult.OK;
                });
            }	
            else
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.SettingFailed"));
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = LanraBex.Windows.DialogResult.Cancel;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            m_ListenPortInfoList.Add(new ListenPortInfo());
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            ListenPortInfo listenPortInfo = this.dgvListenPortList.SelectedItem as ListenPortInfo;
            if (listenPortInfo != null)
            {
                m_ListenPortInfoList.Remove(listenPortInfo);
            }
        }
        //行被选中
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting the row whose item sits in the TextBox Tag lets Delete remove the row
            // being edited, even when the click landed in the text box.
            TextBox text = sender as TextBox;
            if (text != null)
            {
                ListenPortInfo item = text.Tag as ListenPortInfo;
                if (item != null)
                {
                    this.dgvListenPortList.SelectedItem = item;
                }
            }
        }
    }
    /// <summary>
    /// One editable grid row; each setter raises PropertyChanged so bound cells refresh.
    /// </summary>
    public class ListenPortInfo : INotifyPropertyChanged
    {
        private int m_Port;
        /// <summary>
        /// 端口
        /// </summary>
        public int Port
        {
            get { return m_Port; }
            set { m_Port = value; OnPropertyChanged("Port"); }
        }

        private string m_Status = "";
        /// <summary>
        /// 状态
        /// </summary>
        public string Status
        {
            get { return m_Status; }
            set { m_Status = value; OnPropertyChanged("Status"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
