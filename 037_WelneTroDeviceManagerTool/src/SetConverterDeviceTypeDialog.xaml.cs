/*
 * Runs a popup dialog that adds or edits one converter device type: serial line settings, two
 * timeouts and a list of register ranges, written to one indexed slot of a network device. The
 * constructor stores the device, slot index, existing entry and remote flag, then Init fills the
 * combo boxes and the name. When editing, the Loaded handler reads the current settings from the
 * device on a pool thread and posts them back to the UI thread. One bound register collection is
 * filled by that read, by spreadsheet import, and by Add and Delete, and it is read by export and
 * OK, which validates everything before sending it on a pool thread.
 */
namespace WelneTro.DeviceManagerTool
{
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using WelneTro;
    using WelneTro.DeviceManagerTool.Converter;
    using WelneTro.Utility.MultiLanguage;
    using LanraBex.Windows;

    public partial class SetConverterDeviceTypeDialog : BasePopupDialog
    {
        /// <summary>
        /// Bound once as the grid's ItemsSource in the constructor; all later changes mutate this
        /// same instance so the grid follows them, and every change here happens on the UI thread.
        /// </summary>
        private ObservableCollection<ConverterRegisterInfo> m_RegisterInfoList = new ObservableCollection<ConverterRegisterInfo>();
        /// <summary>
        /// Starts empty in add mode and is filled from the existing entry in Init when editing; OK
        /// rejects a blank value.
        /// </summary>
        public static readonly DependencyProperty FullNameProperty = DependencyProperty.Register("FullName", typeof(string), typeof(SetConverterDeviceTypeDialog), new PropertyMetadata(""));
        public string FullName
        {
            get { return (string)GetValue(FullNameProperty); }
            set { SetValue(FullNameProperty, value); }
        }

        /// <summary>
        /// The metadata defaults 9600, 8, 0, 0, 200 and 100 are what a new type shows; each serial
        /// default is a key offered by the combo lists in Init, and the timeout pair already passes
        /// OK's tail-below-head rule (100 &lt; 200).
        /// </summary>
        public static readonly DependencyProperty BaudrateProperty = DependencyProperty.Register("Baudrate", typeof(int), typeof(SetConverterDeviceTypeDialog), new PropertyMetadata(9600));
        public int Baudrate
        {
            get { return (int)GetValue(BaudrateProperty); }
            set { SetValue(BaudrateProperty, value); }
        }

        public static readonly DependencyProperty DatabitProperty = DependencyProperty.Register("Databit", typeof(int), typeof(SetConverterDeviceTypeDialog), new PropertyMetadata(8));
        public int Databit
        {
            get { return (int)GetValue(DatabitProperty); }
            set { SetValue(DatabitProperty, value); }
        }

        /// <summary>
        /// Holds one of the parity codes 0, 1 or 2 used as combo keys in Init, not a bit count.
        /// </summary>
        public static readonly DependencyProperty ParityProperty = DependencyProperty.Register("Parity", typeof(int), typeof(SetConverterDeviceTypeDialog), new PropertyMetadata(0));
        public int Parity
        {
            get { return (int)GetValue(ParityProperty); }
            set { SetValue(ParityProperty, value); }
        }

        /// <summary>
        /// Holds a code, not a count: Init maps 0 to "1", 1 to "1.5" and 2 to "2" stop bits.
        /// </summary>
        public static readonly DependencyProperty StopbitProperty = DependencyProperty.Register("Stopbit", typeof(int), typeof(SetConverterDeviceTypeDialog), new PropertyMetadata(0));
        public int Stopbit
        {
            get { return (int)GetValue(StopbitProperty); }
            set { SetValue(StopbitProperty, value); }
        }

        public static readonly DependencyProperty HeadTimeOutProperty = DependencyProperty.Register("HeadTimeOut", typeof(int), typeof(SetConverterDeviceTypeDialog), new PropertyMetadata(200));
        public int HeadTimeOut
        {
            get { return (int)GetValue(HeadTimeOutProperty); }
            set { SetValue(HeadTimeOutProperty, value); }
        }

        public static readonly DependencyProperty TailTimeOutProperty = DependencyProperty.Register("TailTimeOut", typeof(int), typeof(SetConverterDeviceTypeDialog), new PropertyMetadata(100));
        public int TailTimeOut
        {
            get { return (int)GetValue(TailTimeOutProperty); }
            set { SetValue(TailTimeOutProperty, value); }
        }

        private NetDevice m_Device = null;
        /// <summary>
        /// Null means add mode; otherwise it supplies the name and switches the header and the
        /// Loaded read to edit mode.
        /// </summary>
        private ConverterDeviceTypeInfo m_ModifyDeviceTypeInfo = null;
        /// <summary>
        /// Slot number on the device, passed unchanged to both the read and the write call.
        /// </summary>
        private int m_Index = 0;
        private bool m_IsRemote = false;

        public SetConverterDeviceTypeDialog(NetDevice device, int index, ConverterDeviceTypeInfo modifyDeviceTypeInfo,bool isRemote)
        {
            this.InitializeComponent();
            
            if (modifyDeviceTypeInfo == null)
            {
                this.Header = MultiLanguageHelper.GetMultiLanguage("添加设备类型");
            }
            else
            {
                this.Header = MultiLanguageHelper.GetMultiLanguage("修改设备类型");
            }
            this.dgvRegisterList.ItemsSource = m_RegisterInfoList;

            this.m_Device = device;
            this.m_ModifyDeviceTypeInfo = modifyDeviceTypeInfo;
            this.m_Index = index;
            this.m_IsRemote = isRemote;

            // Init runs after the fields are set because it reads m_ModifyDeviceTypeInfo to
            // prefill the name.
            this.Loaded += SetConverterDeviceTypeDialog_Loaded;
            this.Init();
        }


        /// <summary>
        /// In edit mode, loads the device's current serial settings, timeouts and registers for
        /// this slot into the dialog.
        /// </summary>
        void SetConverterDeviceTypeDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes first so the device read happens only once even if Loaded is raised
            // again.
            this.Loaded -= SetConverterDeviceTypeDialog_Loaded;
            if (this.m_ModifyDeviceTypeInfo != null)
            {
                // The blocking device call runs on a pool thread so the dialog stays responsive;
                // the results are posted back through the Dispatcher because the dependency
                // properties and the bound collection belong to the UI thread.
                ThreadPool.QueueUserWorkItem(obj =>
                {
                    ConverterDeviceTypeDetailInfo detailInfo = null;
                    bool getResult = ConverterHelper.Single.GetDeviceType(this.m_Device.ModelId, this.m_Device.MACAddress, this.m_Device.IPAddress, this.m_Index, out detailInfo,m_IsRemote);
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // When the read fails or returns no detail, an error message is shown and
                        // the default values stay in place.
                        if (getResult && detailInfo != null)
                        {
                            this.Baudrate = detailInfo.Baudrate;
                            this.Databit = detailInfo.Databit;
                            this.Parity = detailInfo.Parity;
                            this.Stopbit = detailInfo.Stopbit;
                            this.HeadTimeOut = detailInfo.HeadTimeOut;
                            this.TailTimeOut = detailInfo.TailTimeOut;
                            if (detailInfo.RegisterInfoList != null && detailInfo.RegisterInfoList.Count > 0)
                            {
                                foreach (ConverterRegisterInfo registerInfo in detailInfo.RegisterInfoList)
                                {
                                    this.m_RegisterInfoList.Add(registerInfo);
                                }
                            }
                        }
                        else
                        {
                            UiMessageBox.ShowDialog("获取设备类型参数失败!");
                        }
                    }));
                });
            }
        }

        /// <summary>
        /// Fills the combo box and grid-column sources with key/display pairs; the integer key is
        /// what the bound properties and register fields store.
        /// </summary>
        private void Init()
        {
            List<KeyValuePair<int, string>> baudrateSource = new List<KeyValuePair<int, string>>();
            baudrateSource.Add(new KeyValuePair<int, string>(1200, "1200"));
            baudrateSource.Add(new KeyValuePair<int, string>(2400, "2400"));
            baudrateSource.Add(new KeyValuePair<int, string>(4800, "4800"));
            baudrateSource.Add(new KeyValuePair<int, string>(9600, "9600"));
            baudrateSource.Add(new KeyValuePair<int, string>(19200, "19200"));
            baudrateSource.Add(new KeyValuePair<int, string>(28800, "28800"));
            baudrateSource.Add(new KeyValuePair<int, string>(38400, "38400"));
            baudrateSource.Add(new KeyValuePair<int, string>(57600, "57600"));
            baudrateSource.Add(new KeyValuePair<int, string>(115200, "115200"));
            this.cmbBaudrate.ItemsSource = baudrateSource;

            List<KeyValuePair<int, string>> databitSource = new List<KeyValuePair<int, string>>();
            databitSource.Add(new KeyValuePair<int, string>(5, "5"));
            databitSource.Add(new KeyValuePair<int, string>(6, "6"));
            databitSource.Add(new KeyValuePair<int, string>(7, "7"));
            databitSource.Add(new KeyValuePair<int, string>(8, "8"));
            this.cmbDatabits.ItemsSource = databitSource;

            List<KeyValuePair<int, string>> paritySource = new List<KeyValuePair<int, string>>();
            paritySource.Add(new KeyValuePair<int, string>(0, "无"));
            paritySource.Add(new KeyValuePair<int, string>(1, "奇校验"));
            paritySource.Add(new KeyValuePair<int, string>(2, "偶校验"));
            this.cmbParity.ItemsSource = paritySource;

            List<KeyValuePair<int, string>> stopbitSource = new List<KeyValuePair<int, string>>();
            stopbitSource.Add(new KeyValuePair<int, string>(0, "1"));
            stopbitSource.Add(new KeyValuePair<int, string>(1, "1.5"));
            stopbitSource.Add(new KeyValuePair<int, string>(2, "2"));
            this.cmbStopbits.ItemsSource = stopbitSource;

            // Register type keys 0 to 3 match the 0..3 range check in btnOK_Click and the type
            // order written in the export header.
            List<KeyValuePair<int, string>> reigsterTypeSource = new List<KeyValuePair<int, string>>();
            reigsterTypeSource.Add(new KeyValuePair<int, string>(0, "线圈"));
            reigsterTypeSource.Add(new KeyValuePair<int, string>(1, "开关"));
            reigsterTypeSource.Add(new KeyValuePair<int, string>(2, "输入"));
            reigsterTypeSource.Add(new KeyValuePair<int, string>(3, "保持"));
            this.registerTypeColumn.ItemsSource = reigsterTypeSource;
            // Only the name comes from the passed entry; every other setting comes from the device
            // read in the Loaded handler.
            if (this.m_ModifyDeviceTypeInfo != null)
            {
                this.FullName = this.m_ModifyDeviceTypeInfo.Name;
            }
        }

        /// <summary>
        /// Validates all inputs in order, stopping at the first failure with a message, then builds
        /// the detail object and writes it to the device in the background.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(this.FullName))
            {
                UiMessageBox.ShowDialog("名称不能为空!");
                return;
            }
            // The limit is counted in GBK bytes, not characters: ASCII letters take one byte and
            // Chinese characters two, so 16 Chinese characters (32 bytes) pass and 17 (34 bytes)
            // are rejected.
            if (Encoding.GetEncoding("GBK").GetBytes(this.FullName).Length > 32)
            {
                UiMessageBox.ShowDialog("名称长度不能超过32个字节!");
                return;
            }
            // Checks the raw text boxes because the int-typed properties cannot represent an empty
            // entry.
            if (string.IsNullOrWhiteSpace(this.txtHeadTimeOut.Text))
            {
                UiMessageBox.ShowDialog("请输入头超时时间!");
                return;
            }
            if (string.IsNullOrWhiteSpace(this.txtTailTimeOut.Text))
            {
                UiMessageBox.ShowDialog("请输入间隔超时时间!");
                return;
            }
            // Tail timeout must be strictly less than head timeout: 200 and 100 pass, while 100
            // and 100 are rejected.
            if (this.TailTimeOut >= this.HeadTimeOut)
            {
                UiMessageBox.ShowDialog("头超时时间必需大于间隔超时时间!");
                return;
            }
            if (this.m_RegisterInfoList.Count == 0)
            {
                UiMessageBox.ShowDialog("请导入寄存器参数!");
                return;
            }
            // Each row must have a start register in 0..65535, a count in 1..120, a type in 0..3
            // and a read code in 0..4; the first bad row stops the save.
            foreach (ConverterRegisterInfo registerInfo in this.m_RegisterInfoList)
            {
                if (registerInfo.StartRegister < 0 || registerInfo.StartRegister > 65535)
                {
                    UiMessageBox.ShowDialog(string.Format("起始寄存器[{0}]超出范围(0~65535)!", registerInfo.StartRegister));
                    return;
                }
                if (registerInfo.RegisterCount < 1 || registerInfo.RegisterCount > 120)
                {
                    UiMessageBox.ShowDialog(string.Format("寄存器个数超出范围(1~120)!", registerInfo.StartRegister));
                    return;
                }
                if (registerInfo.RegisterType < 0 || registerInfo.RegisterType > 3)
                {
                    UiMessageBox.ShowDialog("请选择寄存器类型!");
                    return;
                }
                if (registerInfo.ReadCommand < 0 || registerInfo.ReadCommand > 4)
                {
                    UiMessageBox.ShowDialog("读功能码超出范围(1~4)!");
                    return;
                }
                // A write code of 0 skips the range check; any other value must lie in 5..16, so 6
                // passes and 4 is rejected.
                if (registerInfo.WriteCommand != 0)
                {
                    if (registerInfo.WriteCommand < 5 || registerInfo.WriteCommand > 16)
                    {
                        UiMessageBox.ShowDialog("写功能码超出范围(5~16)!");
                        return;
                    }
                }
            }
            // The snapshot is built on the UI thread, since the dependency properties cannot be
            // read from the pool thread used below.
            ConverterDeviceTypeDetailInfo info = new ConverterDeviceTypeDetailInfo();
            info.Baudrate = this.Baudrate;
            info.Databit = this.Databit;
            info.Parity = this.Parity;
            info.Stopbit = this.Stopbit;
            info.HeadTimeOut = this.HeadTimeOut;
            info.TailTimeOut = this.TailTimeOut;
            foreach (ConverterRegisterInfo registerInfo in this.m_RegisterInfoList)
            {
                info.RegisterInfoList.Add(registerInfo);
            }
            // Disabled to prevent a second submit while the write runs; it is re-enabled in the
            // Dispatcher callback on both success and failure.
            this.btnOK.IsEnabled = false;
            
            // Copied to a local for the same reason: the worker thread must not read FullName.
            string name = this.FullName;

            ThreadPool.QueueUserWorkItem(obj =>
            {
                bool result = false;
                string errMsg = "";
                try
                {
                    // An exception here is logged and leaves result false, so the failure branch
                    // below runs.
                    result = ConverterHelper.Single.SetDeviceType(this.m_Device.ModelId, this.m_Device.MACAddress, this.m_Device.IPAddress, this.m_Index, name, info, out errMsg,this.m_IsRemote);
                }
                catch (Exception ex)
                {
                    TestHelper.OutputMsg(ex.ToString(), true);
                }
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.btnOK.IsEnabled = true;
                    if (result)
                    {
                        // The dialog closes with OK only after the user dismisses the success
                        // message, from inside its callback.
                        UiMessageBox.ShowDialog("下载参数成功!", dialogResult =>
                        {
                            this.DialogResult = DialogResult.OK;
                        });
                    }
                    else
                    {
                        // Appends the device's error text when the write supplied one; otherwise
                        // shows a generic failure message.
                        if (string.IsNullOrWhiteSpace(errMsg))
                        {
                            UiMessageBox.ShowDialog("下载参数失败!");
                        }
                        else
                        {
                            UiMessageBox.ShowDialog("下载参数失败：" + errMsg);
                        }
                    }
                }));
            });
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without writing anything to the device.
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Replaces the register list with rows read from an .xls file whose first five columns are
        /// start register, count, type, read code and write code, the same order export writes.
        /// </summary>
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog adminOpenFileDialog = new OpenFileDialog();
            adminOpenFileDialog.Filter = "*.xls|*.xls";
            if (adminOpenFileDialog.ShowDialog() == true)
            {
                string fileName = adminOpenFileDialog.FileName;
                try
                {
                    DataTable dt = ExcelHepler.Import(fileName, true);

                    if (dt != null)
                    {
                        // Checked before clearing, so a file with fewer than five columns leaves
                        // the current list untouched.
                        if (dt.Columns.Count < 5)
                        {
                            UiMessageBox.ShowDialog("导入失败：文件格式不正确");

                            return;
                        }
                        this.m_RegisterInfoList.Clear();
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            ConverterRegisterInfo registerInfo = new ConverterRegisterInfo();
                            // A cell that is not an integer throws and lands in the catch below;
                            // rows added before that row stay in the list.
                            registerInfo.StartRegister = Convert.ToInt32(dt.Rows[i][0].ToString());
                            registerInfo.RegisterCount = Convert.ToInt32(dt.Rows[i][1].ToString());
                            registerInfo.RegisterType = Convert.ToInt32(dt.Rows[i][2].ToString());
                            registerInfo.ReadCommand = Convert.ToInt32(dt.Rows[i][3].ToString());
                            registerInfo.WriteCommand = Convert.ToInt32(dt.Rows[i][4].ToString());
                            this.m_RegisterInfoList.Add(registerInfo);
                        }
                    }
                    else
                    {
                        UiMessageBox.ShowDialog("导入失败!");
                    }
                }
                catch (Exception ex)
                {
                    TestHelper.OutputMsg(ex.ToString(),true);
                    UiMessageBox.ShowDialog("导入失败：" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Writes the current register list to an .xls file with five columns in the order import
        /// expects, so an exported file can be imported back unchanged.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog adminSaveFileDialog = new SaveFileDialog();
            adminSaveFileDialog.Filter = "*.xls|*.xls";
            if (adminSaveFileDialog.ShowDialog() == true)
            {
                string fileName = adminSaveFileDialog.FileName;
                DataTable dt = new DataTable();
                // Columns are addressed by position (dr[0] to dr[4]), so their order here must
                // match the column indexes read in btnImport_Click.
                dt.Columns.Add("起始寄存器");
                dt.Columns.Add("寄存器个数");
                dt.Columns.Add("寄存器类型(0-线圈,1-开关,2-输入,3-保持)");
                dt.Columns.Add("读功能码(0表示不支持)");
                dt.Columns.Add("写功能码(0表示不支持)");
                foreach (ConverterRegisterInfo registerInfo in this.m_RegisterInfoList)
                {
                    DataRow dr = dt.NewRow();
                    dr[0] = registerInfo.StartRegister;
                    dr[1] = registerInfo.RegisterCount;
                    dr[2] = registerInfo.RegisterType;
                    dr[3] = registerInfo.ReadCommand;
                    dr[4] = registerInfo.WriteCommand;
                    dt.Rows.Add(dr);
                }
                DataSet dataSet = new DataSet();
                dataSet.Tables.Add(dt);

                // Stays disabled until Export reports back; the callback is marshalled through the
                // Dispatcher before the button and message box are touched.
                this.btnExport.IsEnabled = false;
                ExcelHepler.Export(dataSet, fileName, true, (result, errMsg) =>
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.btnExport.IsEnabled = true;
                        if (result)
                        {
                            UiMessageBox.ShowDialog("导出成功!");
                        }
                        else
                        {
                            UiMessageBox.ShowDialog("导出失败：" + errMsg);
                        }
                    }));
                });
            }
        }

        /// <summary>
        /// Appends a register with the type's default field values; any out-of-range value is
        /// caught later by the checks in btnOK_Click.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            this.m_RegisterInfoList.Add(new ConverterRegisterInfo());
        }

        /// <summary>
        /// Deletes the selected register rows after the user confirms.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            List<ConverterRegisterInfo> deleteList = new List<ConverterRegisterInfo>();
            // Copies the selection into a separate list, skipping any selected entry that is not a
            // register row, so the set to delete is fixed before the confirmation appears and the
            // collection is not changed while SelectedItems is being read.
            foreach (object selectedObj in this.dgvRegisterList.SelectedItems)
            {
                ConverterRegisterInfo registerInfo = selectedObj as ConverterRegisterInfo;
                if (registerInfo != null)
                {
                    deleteList.Add(registerInfo);
                }
            }
            if (deleteList.Count == 0)
            {
                UiMessageBox.ShowDialog("请选择需要删除寄存器!");
                return;
            }
            // Removal happens only in the OK branch of the confirmation callback; Cancel leaves
            // the list unchanged.
            UiMessageBox.ShowDialog("是否删除选择的寄存器", "提示", UiMessageButtons.OKAndCancelButton, dialogResult =>
            {
                if (dialogResult == DialogResult.OK)
                {
                    foreach (ConverterRegisterInfo registerInfo in deleteList)
                    {
                        this.m_RegisterInfoList.Remove(registerInfo);
                    }
                }
            });
        }
    }
}
