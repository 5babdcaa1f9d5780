/*
 * Dialog that reads and writes a device's CAN filter settings, shown as two grids of
 * FilterParamInfo rows. On load it queries the device in the background with value 65410 and maps
 * the 336-byte reply onto CanFilterParam. The first 14 units go to the CAN1 list and the rest to
 * the CAN2 list. On OK it checks that every row's ID and Mask are four space-separated hex bytes,
 * packs both lists into 28 units and sends them with value 65408. FilterParamInfo raises
 * PropertyChanged in each setter, so grid edits and code changes stay in sync.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using LanraBex.DeviceAPI;
using LanraBex.Windows;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows;
using WelneTro.Utility.MultiLanguage;
using WelneTro.DeviceManagerTool.Converter;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// FilterParamSettingDialog.xaml 的交互逻辑
    /// </summary>
    public partial class FilterParamSettingDialog : BasePopupDialog
    {
        /// <summary>
        /// The device whose MACAddress addresses both C2000API calls.
        /// </summary>
        NetDevice m_Device;
        bool m_IsRemote;

        ObservableCollection<ConverterChildDeviceInfo> m_ConverterChildDeviceInfoList = new ObservableCollection<ConverterChildDeviceInfo>();
        /// <summary>
        /// Rows for filter units 0–13, bound to dgvFilterParam1 and checked as CAN1.
        /// </summary>
        ObservableCollection<FilterParamInfo> m_FilterParamInfoList1 = new ObservableCollection<FilterParamInfo>();
        /// <summary>
        /// Rows for units from index 14 onward, bound to dgvFilterParam2 and checked as CAN2.
        /// </summary>
        ObservableCollection<FilterParamInfo> m_FilterParamInfoList2 = new ObservableCollection<FilterParamInfo>();

        public FilterParamSettingDialog(NetDevice device)
        {
            InitializeComponent();

            Header = MultiLanguageHelper.GetMultiLanguage("滤波参数配置");
            m_Device = device;

            dgvFilterParam1.ItemsSource = m_FilterParamInfoList1;
            dgvFilterParam2.ItemsSource = m_FilterParamInfoList2;

            Loaded += FilterParamSettingDialog_Loaded;

            Init();
        }

        private void Init()
        {
            // Each option list maps the integer stored in a row to a label, and the same list
            // instance feeds the matching CAN1 and CAN2 columns.
            List<KeyValuePair<int, string>> filterTypeList = new List<KeyValuePair<int, string>>();
            filterTypeList.Add(new KeyValuePair<int, string>(0, "标准帧"));
            filterTypeList.Add(new KeyValuePair<int, string>(1, "扩展帧"));

            columnFilterType1.ItemsSource = filterTypeList;
            columnFilterType2.ItemsSource = filterTypeList;

            List<KeyValuePair<int, string>> activeFilterList = new List<KeyValuePair<int, string>>();
            activeFilterList.Add(new KeyValuePair<int, string>(0, "不激活"));
            activeFilterList.Add(new KeyValuePair<int, string>(1, "激活"));

            columnActiveState1.ItemsSource = activeFilterList;
            columnActiveState2.ItemsSource = activeFilterList;

            List<KeyValuePair<int, string>> bitsFilterList = new List<KeyValuePair<int, string>>();
            // The grid stores the index, so 0 shows as 16 and 1 shows as 32; the bit width itself
            // is never stored.
            bitsFilterList.Add(new KeyValuePair<int, string>(0, "16"));
            bitsFilterList.Add(new KeyValuePair<int, string>(1, "32"));

            columnBits1.ItemsSource = bitsFilterList;
            columnBits2.ItemsSource = bitsFilterList;

            List<KeyValuePair<int, string>> modeFilterList = new List<KeyValuePair<int, string>>();
            modeFilterList.Add(new KeyValuePair<int, string>(0, "列表模式"));
            modeFilterList.Add(new KeyValuePair<int, string>(1, "掩码模式"));

            columnMode1.ItemsSource = modeFilterList;
            columnMode2.ItemsSource = modeFilterList;
        }

        void FilterParamSettingDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler unsubscribes first, so a later Loaded event does not query the device a
            // second time.
            Loaded -= FilterParamSettingDialog_Loaded;

            // The blocking device call runs on a pool thread. Results go back through
            // Dispatcher.BeginInvoke because the collections are bound to the grids and must be
            // changed on the UI thread.
            ThreadPool.QueueUserWorkItem(new WaitCallback(obj =>
            {
                byte[] sndData = new byte[0];
                byte[] rspData = new byte[336];
                // rspDataLen goes in as the buffer size, 336, and is passed by ref so the call can
                // write a length back.
                int rspDataLen = rspData.Length;
                bool bRet = C2000API.SendDataToC2000(m_Device.MACAddress, 65410, sndData, sndData.Length, rspData, ref rspDataLen, 2000);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (bRet)
                    {
                        try
                        {
                            // BytesToStruct maps the whole reply onto CanFilterParam; any
                            // exception here is caught below and shown to the user.
                            CanFilterParam canFilterParam = (CanFilterParam)DeviceDataParse.BytesToStruct(rspData, typeof(CanFilterParam));

                            for (int i = 0; i < canFilterParam.Units.Length; i++)
                            {
                                CanFilterParaUnit canFilterParaUnit = canFilterParam.Units[i];
                                FilterParamInfo filterParamInfo = new FilterParamInfo();
                                filterParamInfo.FilterType = canFilterParaUnit.ft;
                                filterParamInfo.ActiveState = canFilterParaUnit.active;
                                filterParamInfo.Bits = canFilterParaUnit.bits;
                                filterParamInfo.Mode = canFilterParaUnit.mode;
                                // id and mask are shown as the bytes from BitConverter.GetBytes
                                // joined by spaces, in machine byte order. On a little-endian PC,
                                // id 0x12345678 shows as "78 56 34 12", and HexStringToUint
                                // reverses this when saving.
                                filterParamInfo.ID = BitConverter.ToString(BitConverter.GetBytes(canFilterParaUnit.id), 0).Replace("-", " ");
                                filterParamInfo.Mask = BitConverter.ToString(BitConverter.GetBytes(canFilterParaUnit.mask), 0).Replace("-", " ");

                                // Units 0–13 become CAN1 rows and every later unit becomes a CAN2
                                // row; for example, unit 14 is the first CAN2 row.
                                if (i < 14)
                                {
                                    m_FilterParamInfoList1.Add(filterParamInfo);
                                }
                                else
                                {
                                    m_FilterParamInfoList2.Add(filterParamInfo);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            UiMessageBox.ShowDialog("区域滤波参数配置失败：" + ex.Message);
                        }
                    }
                    else
                    {
                        UiMessageBox.ShowDialog("获取滤波参数配置失败!");
                        return;
                    }
                }));
            }));
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Both lists are validated before anything is sent. The first bad cell switches to its
            // tab (0 for CAN1, 1 for CAN2), shows a message and stops.
            foreach (var item in m_FilterParamInfoList1)
            {
                // An ID must be non-blank and must parse through HexStringToUint, which means
                // exactly four hex byte tokens; Mask below follows the same rule.
                if (string.IsNullOrWhiteSpace(item.ID))
                {
                    tabControl.SelectedIndex = 0;
                    UiMessageBox.ShowDialog("请输入CAN1过滤验收码!");
                    return;
                }
                else
                {
                    var tuple = HexStringToUint(item.ID);
                    if (!tuple.Item1)
                    {
                        tabControl.SelectedIndex = 0;
                        UiMessageBox.ShowDialog("CAN1过滤验收码输入不正确!");
                        return;
                    }
                }

                if (string.IsNullOrWhiteSpace(item.Mask))
                {
                    tabControl.SelectedIndex = 0;
                    UiMessageBox.ShowDialog("请输入CAN1过滤屏蔽码!");
                    return;
                }
                else
                {
                    var tuple = HexStringToUint(item.Mask);
                    if (!tuple.Item1)
                    {
                        tabControl.SelectedIndex = 0;
                        UiMessageBox.ShowDialog("CAN1过滤屏蔽码输入不正确!");
                        return;
                    }
                }
            }

            foreach (var item in m_FilterParamInfoList2)
            {
                if (string.IsNullOrWhiteSpace(item.ID))
                {
                    tabControl.SelectedIndex = 1;
                    UiMessageBox.ShowDialog("请输入CAN2过滤验收码!");
                    return;
                }
                else
                {
                    var tuple = HexStringToUint(item.ID);
                    if (!tuple.Item1)
                    {
                        tabControl.SelectedIndex = 1;
                        UiMessageBox.ShowDialog("CAN2过滤验收码输入不正确!");
                        return;
                    }
                }

                if (string.IsNullOrWhiteSpace(item.Mask))
                {
                    tabControl.SelectedIndex = 1;
                    UiMessageBox.ShowDialog("请输入CAN2过滤屏蔽码!");
                    return;
                }
                else
                {
                    var tuple = HexStringToUint(item.Mask);
                    if (!tuple.Item1)
                    {
                        tabControl.SelectedIndex = 1;
                        UiMessageBox.ShowDialog("CAN2过滤屏蔽码输入不正确!");
                        return;
                    }
                }
            }

            CanFilterParam canFilterParam = new CanFilterParam();
            // 28 units are always sent, 14 per channel. Slots without a row keep the array's
            // default value; for example, with 10 CAN2 rows, units 24–27 stay default. Rows past
            // the fourteenth in either list are not sent.
            canFilterParam.Units = new CanFilterParaUnit[14 * 2];
            for (int i = 0; i < 14; i++)
            {
                if (m_FilterParamInfoList1.Count > i)
                {
                    canFilterParam.Units[i] = FilterParamInfoToStruct(m_FilterParamInfoList1[i]);
                }

                if (m_FilterParamInfoList2.Count > i)
                {
                    canFilterParam.Units[14 + i] = FilterParamInfoToStruct(m_FilterParamInfoList2[i]);
                }
            }

            byte[] sndData = DeviceDataParse.StructToBytes(canFilterParam);
            // Only the returned bool decides success; the 4-byte reply buffer is not inspected
            // afterwards.
            byte[] rspData = new byte[4];
            int rspDataLen = rspData.Length;
            // This send runs on the UI thread, so the dialog waits until the call returns.
            bool bRet = C2000API.SendDataToC2000(m_Device.MACAddress, 65408, sndData, sndData.Length, rspData, ref rspDataLen, 2000);

            if (bRet)
            {
                // DialogResult becomes OK only inside the message box callback, which ignores its
                // argument r.
                UiMessageBox.ShowDialog("配置成功!", new UiMessageBox.OKAndCanelEvenTreatment(r =>
                {
                    DialogResult = DialogResult.OK;
                })
                );
            }
            else
            {
                UiMessageBox.ShowDialog("配置失败!");
            }
        }

        /// <summary>
        /// 字符串转换为uint
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        Tuple<bool, uint> HexStringToUint(string str)
        {
            bool parsed = false;
            uint uintVal = 0;

            try
            {
                // Splits on spaces, dropping empty entries from repeated spaces, and requires
                // exactly four tokens; any other count returns (false, 0).
                string[] tokens = str.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length == 4)
                {
                    List<byte> byteList = new List<byte>();
                    foreach (var item in tokens)
                    {
                        // Each token is read as base-16, so "FF" gives 255, while "1FF" or "zz"
                        // throws and ends up in the empty catch.
                        byte data = Convert.ToByte(item, 16);
                        byteList.Add(data);
                    }

                    // Bytes are combined in machine byte order. For example, "78 56 34 12" gives
                    // 0x12345678 on a little-endian machine, which undoes the display formatting
                    // used when loading.
                    uintVal = BitConverter.ToUInt32(byteList.ToArray(), 0);
                    parsed = true;
                }
            }
            catch { }

            return new Tuple<bool, uint>(parsed, uintVal);
        }

        /// <summary>
        /// Called only after btnOK_Click has validated every row; a parse failure here would
        /// quietly store 0, because only Item2 is read.
        /// </summary>
        CanFilterParaUnit FilterParamInfoToStruct(FilterParamInfo info)
        {
            CanFilterParaUnit canFilterParaUnit = new CanFilterParaUnit();
            // The (byte) casts keep the low 8 bits, which is enough for the 0/1 options these
            // columns offer.
            canFilterParaUnit.ft = (byte)info.FilterType;
            canFilterParaUnit.active = (byte)info.ActiveState;
            canFilterParaUnit.bits = (byte)info.Bits;
            canFilterParaUnit.mode = (byte)info.Mode;
            var tuple = HexStringToUint(info.ID);
            canFilterParaUnit.id = tuple.Item2;
            tuple = HexStringToUint(info.Mask);
            canFilterParaUnit.mask = tuple.Item2;

            return canFilterParaUnit;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }
    }

    /// <summary>
    /// 滤波参数
    /// </summary>
    public class FilterParamInfo : INotifyPropertyChanged
    {
        int m_FilterType;
        int m_ActiveState;
        int m_Bits;
        int m_Mode;
        /// <summary>
        /// New rows start as four zero bytes, which already pass the OK-button checks.
        /// </summary>
        string m_ID = "00 00 00 00";
        string m_Mask = "00 00 00 00";

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name. Every setter calls it, even when the value
        /// has not changed, so bound cells refresh.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public int FilterType
        {
            get
            {
                return m_FilterType;
            }
            set
            {
                m_FilterType = value;
                OnPropertyChanged("FilterType");
            }
        }

        public int ActiveState
        {
            get
            {
                return m_ActiveState;
            }
            set
            {
                m_ActiveState = value;
                OnPropertyChanged("ActiveState");
            }
        }

        public int Bits
        {
            get
            {
                return m_Bits;
            }
            set
            {
                m_Bits = value;
                OnPropertyChanged("Bits");
            }
        }

        public int Mode
        {
            get
            {
                return m_Mode;
            }
            set
            {
                m_Mode = value;
                OnPropertyChanged("Mode");
            }
        }

        /// <summary>
        /// Held as display text and converted to uint only when the settings are saved.
        /// </summary>
        public string ID
        {
            get
            {
                return m_ID;
            }
            set
            {
                m_ID = value;
                OnPropertyChanged("ID");
            }
        }

        public string Mask
        {
            get
            {
                return m_Mask;
            }
            set
            {
                m_Mask = value;
                OnPropertyChanged("Mask");
            }
        }
    }
}
