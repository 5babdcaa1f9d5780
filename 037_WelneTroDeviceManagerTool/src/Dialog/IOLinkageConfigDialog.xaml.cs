/*
 * Edits the IO linkage rules of one network device: each rule ties an output point (DO or AO) to a
 * list of DI/AI input conditions, an output value, a delay and an enabled flag. When the window
 * loads, GetConfig opens a device handle and a UDP handle through GetCommunication, sends command
 * 0xFF55, parses the binary reply into IOLinkageConfigInfo rows and stores the device's
 * DI/AI/DO/AO point counts. The grid and the add, modify, delete and condition buttons edit that
 * one ObservableCollection, and Ctrl+C/Ctrl+V copy cell values between rows. btnOK validates every
 * row, packs the counts and rows back into the same byte layout GetConfig reads, and sends them
 * with command 0xFF57. IOLinkagePoint and IOLinkageConfigInfo are the bindable row models, and
 * they rebuild their display name and failure-type list whenever the point changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LanraBex.Entity;
using LanraBex.Windows;
using LanraBex.DeviceAPI;
using Newtonsoft.Json;
using System.IO.Ports;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using LanraBex.Windows.UiDataGridViewControl;
using WelneTro.DataSerialization;

using El_Kond_PointTypeEnum = WelneTro.DeviceManagerTool.Common.IOPointTypeEnum;

namespace WelneTro.DeviceManagerTool.Dialog
{
    /// <summary>
    /// IOLinkageConfigDialog.xaml 的交互逻辑
    /// </summary>
    public partial class IOLinkageConfigDialog : BasePopupDialog
    {
        /// <summary>
        /// The grid's ItemsSource. GetConfig fills it from the device, the add, delete and paste
        /// handlers change it, and btnOK serializes it in list order, so the row order here is the
        /// order sent to the device.
        /// </summary>
        ObservableCollection<IOLinkageConfigInfo> m_IOLinkageConfigInfoList = new ObservableCollection<IOLinkageConfigInfo>();
        NetDevice m_Device;
        /// <summary>
        /// Set by Ctrl+C to the selected row object itself, not a snapshot of it. A later Ctrl+V
        /// pastes whatever that row holds at paste time, and the copy stays valid even after the
        /// row is deleted.
        /// </summary>
        IOLinkageConfigInfo m_CopyConfig;//复制的配置
        /// <summary>
        /// 构造方法
        /// </summary>
        public IOLinkageConfigDialog(NetDevice device)
        {
            this.InitializeComponent();
            Init(device);
            // PreviewKeyDown tunnels down to the grid before the grid's own KeyDown handling runs,
            // so Ctrl+C/Ctrl+V reach this handler even while the grid has focus.
            this.dgvLinkage.PreviewKeyDown += DgvLinkage_PreviewKeyDown;
        }

        /// <summary>
        /// Point counts reported by the device in GetConfig. They size the point choices in the
        /// add, modify and condition dialogs and are written back unchanged as the first four bytes
        /// in btnOK. If GetConfig fails they stay zero.
        /// </summary>
        private int m_DOCount;
        private int m_AOCount;
        private int m_DICount;
        private int m_AICount;
        /// <summary>
        /// Paste works per column. CurrentCell picks the property by the column's SortMemberPath,
        /// and every selected row except the copied one receives that value. Any exception is
        /// logged rather than shown.
        /// </summary>
        private void DgvLinkage_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                //ctrl+c复制
                if ((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control)
                {
                    if (e.Key == System.Windows.Input.Key.C)
                    {
                        if (this.dgvLinkage.SelectedItem != null)
                        {
                            m_CopyConfig = this.dgvLinkage.SelectedItem as IOLinkageConfigInfo;
                        }
                    }
                    else if (e.Key == System.Windows.Input.Key.V)
                    {

                        // Ctrl+V does nothing until a row has been copied.
                        if (m_CopyConfig == null)
                        {
                            return;
                        }
                        var selectedCell = this.dgvLinkage.CurrentCell;
                        if (this.dgvLinkage.SelectedItems != null && this.dgvLinkage.SelectedItems.Count > 0)
                        {
                            // ContainerFromItem returns null when the row is virtualized off
                            // screen. In that case the editing check is skipped and the paste goes
                            // ahead.
                            var currentRow = this.dgvLinkage.ItemContainerGenerator.ContainerFromItem(this.dgvLinkage.SelectedItem) as System.Windows.Controls.DataGridRow;
                            //如果当前选中的行是在编辑状态，则不执行粘贴
                            if (currentRow != null && currentRow.IsEditing)
                            {
                                // Pasting into a row that is being edited would conflict with the
                                // cell editor's pending value, so the key is left to the grid.
                                return;
                            }
                            // SortMemberPath doubles as the property name of IOLinkageConfigInfo
                            // that the column shows. A column with an empty path ignores paste.
                            string col = this.dgvLinkage.CurrentCell.Column.SortMemberPath;
                            if (!string.IsNullOrWhiteSpace(col))
                            {
                                // The point is assigned as the copied row's own IOLinkagePoint
                                // instance, so after pasting, the target rows and the source share
                                // one object. Assigning Point also makes each target rebuild its
                                // FailureTypeList.
                                if (col == "Point")
                                {
                                    foreach (var item in this.dgvLinkage.SelectedItems)
                                    {
                                        IOLinkageConfigInfo detailItem = item as IOLinkageConfigInfo;
                                        if (detailItem != null)
                                        {
                                            // Skipping the source row avoids assigning a row's
                                            // values to itself. For ConditionList that would
                                            // otherwise replace the source's list with a copy of
                                            // itself.
                                            if (detailItem != m_CopyConfig)
                                            {
                                                detailItem.Point = m_CopyConfig.Point;
                                            }
                                        }
                                    }
                                }
                                else if (col == "ConditionList")
                                {
                                    foreach (var item in this.dgvLinkage.SelectedItems)
                                    {
                                        IOLinkageConfigInfo detailItem = item as IOLinkageConfigInfo;
                                        if (detailItem != null)
                                        {
                                            if (detailItem != m_CopyConfig)
                                            {

                                                // A null source list becomes an empty list, so later
                                                // code that iterates ConditionList, such as btnOK,
                                                // never sees null on a pasted row.
                                                if (m_CopyConfig.ConditionList == null)
                                                {
                                                    detailItem.ConditionList = new List<IOLinkageConditionInfo>();
                                                }
                                                else
                                                {
                                                    // Serializing and deserializing through JSON gives
                                                    // each target row its own list and condition
                                                    // objects. Editing one row's conditions afterwards
                                                    // leaves the others unchanged.
                                                    detailItem.ConditionList = JsonConvert.DeserializeObject<List<IOLinkageConditionInfo>>(JsonConvert.SerializeObject(m_CopyConfig.ConditionList));
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Reads any other column generically by reflection. If the
                                    // path names no public property, GetProperty returns null and
                                    // the resulting exception lands in the catch below. Value-type
                                    // properties come back boxed, so 0 or false are still non-null
                                    // and get pasted.
                                    object value = m_CopyConfig.GetType().GetProperty(col).GetValue(m_CopyConfig, null);
                                    // A null source value, such as a null reference-type property,
                                    // leaves every target unchanged instead of clearing it.
                                    if (value != null)
                                    {
                                        foreach (var item in this.dgvLinkage.SelectedItems)
                                        {
                                            IOLinkageConfigInfo detailItem = item as IOLinkageConfigInfo;
                                            if (detailItem != null)
                                            {
                                                if (detailItem != m_CopyConfig)
                                                {
                                                    // SetValue raises the property's setter, so
                                                    // OnPropertyChanged fires and the grid cell
                                                    // refreshes.
                                                    detailItem.GetType().GetProperty(col).SetValue(detailItem, value, null);

                                                }
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Paste failures are only logged; the grid keeps whatever rows were already
                // updated before the exception.
                TestHelper.OutputMsg(ex.ToString(), true);
            }
        }
        /// <summary>
        /// Runs from the constructor right after InitializeComponent, because it needs the named
        /// columns and grid to exist. The device read is deferred to Loaded.
        /// </summary>
        private void Init(NetDevice device)
        {
            List<KeyValuePair<int, string>> conditionTypeList = new List<KeyValuePair<int, string>>();
            conditionTypeList.Add(new KeyValuePair<int, string>(0, "任一条件成立"));
            conditionTypeList.Add(new KeyValuePair<int, string>(1, "所有条件成立"));
            // Items for the condition-type combo column: 0 means any condition holds and 1 means
            // all conditions hold. The same integer is sent as ConditionType in btnOK.
            this.columnConditionType.ItemsSource = conditionTypeList;

            m_Device = device;
            this.dgvLinkage.ItemsSource = m_IOLinkageConfigInfoList;

            // Deferring GetConfig to Loaded lets the window appear before the blocking device call
            // and its error boxes run.
            this.Loaded += IOLinkageConfigDialog_Loaded;
        }

        private void IOLinkageConfigDialog_Loaded(object sender, RoutedEventArgs e)
        {

            // Unsubscribing first means a second Loaded, for example after the window is
            // re-parented, does not read the device again and append duplicate rows.
            this.Loaded -= IOLinkageConfigDialog_Loaded;

            //获取联动配置
            GetConfig();
        }

        /// <summary>
        /// 获取联动配置
        /// </summary>
        private void GetConfig()
        {
            // Both handles start as zero so the finally block has defined values to close even if
            // GetCommunication throws before setting them.
            IntPtr deviceHandle = IntPtr.Zero;
            IntPtr udpHandle = IntPtr.Zero;
            try
            {
                // GetCommunication resets both handles to zero on any failure, so checking both
                // for non-zero is the only success test needed here.
                GetCommunication(m_Device.ModelId, m_Device.MACAddress, m_Device.IPAddress, ref deviceHandle, ref udpHandle, false);
                if (deviceHandle != IntPtr.Zero && udpHandle != IntPtr.Zero)
                {
                    // An empty request with a 2048-byte reply buffer. responseLen is passed by
                    // ref, so the call can update it with the length actually received. Parsing
                    // reads from the start of the buffer and does not check that length.
                    byte[] request = new byte[0];
                    int responseLen = 2048;
                    byte[] response = new byte[responseLen];
                    int ret = KonNaDAPI.DoC2000ProtocolFunction(udpHandle, deviceHandle, 0xFF55, request, 0, 0xFF56, response, ref responseLen, 5000);
                    if (ret == 0)
                    {
                        int readIndex = 0;
                        // The reply starts with DI, AI, DO and AO counts, one byte each, in that
                        // order, then two Int16 values: the number of linkages and their total
                        // byte length. btnOK writes the same header order.
                        int diCount = BaseParseUtility.ReadByte(response, ref readIndex);
                        int aiCount = BaseParseUtility.ReadByte(response, ref readIndex);
                        int doCount = BaseParseUtility.ReadByte(response, ref readIndex);
                        int aoCount = BaseParseUtility.ReadByte(response, ref readIndex);

                        m_DOCount = doCount;
                        m_AOCount = aoCount;
                        m_DICount = diCount;
                        m_AICount = aiCount;

                        //联动个数
                        Int16 linkageCount = BaseParseUtility.ReadInt16(response, ref readIndex);
                        //联动配置字节个数
                        Int16 linkageByteLen = BaseParseUtility.ReadInt16(response, ref readIndex);

                        // The byte length is only checked for being positive. Records are parsed
                        // by walking readIndex through each one, not by using this length.
                        if (linkageCount > 0 && linkageByteLen > 0)
                        {
                            for (int i = 0; i < linkageCount; i++)
                            {
                                // The point type and index come zero-based on the wire and are
                                // stored one higher. For example, bytes 1 and 2 become PointType 2
                                // and Index 3. btnOK subtracts one again for the index and writes
                                // type 0 for DO and 1 otherwise.
                                int pointType = BaseParseUtility.ReadByte(response, ref readIndex) + 1;
                                int pointIndex = BaseParseUtility.ReadByte(response, ref readIndex) + 1;

                                IOLinkageConfigInfo configInfo = new IOLinkageConfigInfo();
                                configInfo.Point = new IOLinkagePoint() { PointType = pointType, Index = pointIndex };
                                // Convert.ToBoolean on the byte turns any non-zero enable byte
                                // into true.
                                configInfo.Enabled = Convert.ToBoolean(BaseParseUtility.ReadByte(response, ref readIndex));
                                configInfo.ConditionType = BaseParseUtility.ReadByte(response, ref readIndex);
                                // Two count bytes follow. Only their sum is used, as the number of
                                // condition records, because each condition's own high bit decides
                                // whether it is DI or AI.
                                int doConditionCount = BaseParseUtility.ReadByte(response, ref readIndex);
                                int diConditionCount = BaseParseUtility.ReadByte(response, ref readIndex);
                                int outputValue = BaseParseUtility.ReadUInt16(response, ref readIndex);
                                // For DO rows the UInt16 is the raw output state. Other rows store
                                // it in thousandths, so 12000 on the wire reads as 12.0.
                                if (pointType == (int)El_Kond_PointTypeEnum.DO)
                                {
                                    configInfo.OutputValue = outputValue;
                                }
                                else
                                {
                                    configInfo.OutputValue = outputValue * 0.001;
                                }
                                // The delay is read as a 4-byte Int32, although btnOK only accepts
                                // delays from 0 to 65535.
                                configInfo.DelayTime = BaseParseUtility.ReadInt32(response, ref readIndex);
                                configInfo.ConditionList = new List<IOLinkageConditionInfo>();
                                //联动条件
                                for (int j = 0; j < doConditionCount + diConditionCount; j++)
                                {
                                    // Each condition is 4 bytes: a point byte, a condition byte
                                    // and a UInt16 value.
                                    byte linkageConditionPointIndex = BaseParseUtility.ReadByte(response, ref readIndex);
                                    // Bit 7 of the point byte selects the input type (0 = DI, 1 =
                                    // AI), and bits 0–6 hold the zero-based index.
                                    int linkageConditionPointType = linkageConditionPointIndex >> 7;

                                    IOLinkageConditionInfo conditionInfo = new IOLinkageConditionInfo();
                                    conditionInfo.Point = new IOLinkagePoint();
                                    if (linkageConditionPointType == 0)
                                    {
                                        conditionInfo.Point.PointType = (int)El_Kond_PointTypeEnum.DI;
                                        // Shifting left inside a byte cast drops bit 7, and
                                        // shifting back right restores bits 0–6. For example, 0x85
                                        // has bit 7 set, so it is AI; (byte)(0x85 << 1) is 0x0A,
                                        // and 0x0A >> 1 is 5, which gives Index 6 (AI6).
                                        byte _pointIndex = (byte)(linkageConditionPointIndex << 1);
                                        conditionInfo.Point.Index = (_pointIndex >> 1) + 1;
                                        conditionInfo.Condition = BaseParseUtility.ReadByte(response, ref readIndex);
                                        conditionInfo.Value = BaseParseUtility.ReadUInt16(response, ref readIndex);
                                    }
                                    else
                                    {
                                        conditionInfo.Point.PointType = (int)El_Kond_PointTypeEnum.AI;
                                        byte _pointIndex = (byte)(linkageConditionPointIndex << 1);
                                        conditionInfo.Point.Index = (_pointIndex >> 1) + 1;
                                        conditionInfo.Condition = BaseParseUtility.ReadByte(response, ref readIndex);
                                        // AI condition values are scaled by 0.001 like analog
                                        // outputs, so 4500 reads as 4.5. btnOK multiplies by 1000
                                        // and rounds to write it back.
                                        conditionInfo.Value = BaseParseUtility.ReadUInt16(response, ref readIndex) * 0.001;
                                    }
                                    configInfo.ConditionList.Add(conditionInfo);
                                }
                                // Rows are appended to what is already in the list. Because Loaded
                                // is unsubscribed, this runs once per window.
                                m_IOLinkageConfigInfoList.Add(configInfo);
                            }
                        }
                    }
                    else
                    {
                        TestHelper.OutputMsg("获取联动配置失败，结果码：" + ret.ToString(), true);
                        UiMessageBox.ShowDialog("获取联动配置失败!");
                    }
                }
                else
                {
                    UiMessageBox.ShowDialog("获取联动配置失败!");
                }
                return;
            }
            catch (Exception ex)
            {
                UiMessageBox.ShowDialog("获取联动配置失败，原因：" + ex.Message);
                return;
            }
            finally
            {
                // The handles are closed on every exit path, including the early returns above.
                // When connecting failed they are IntPtr.Zero.
                KonNaDAPI.CloseKndHandle(deviceHandle);
                KonNaDAPI.CloseKndHandle(udpHandle);
            }

        }
        /// <summary>
        /// Creates the device handle from model id and MAC, then either a TCP or a UDP connection
        /// to the given IP. The callers in this class pass isRemote as false, so they use UDP. On
        /// failure both out handles end up as IntPtr.Zero, and the caller tests for that.
        /// </summary>
        private void GetCommunication(int modelId, string mac, string ip, ref IntPtr deviceHandle, ref IntPtr udpHandle, bool isRemote = false)
        {
            // Resetting the ref arguments first means a caller never sees handles left over from
            // an earlier call if creation throws.
            deviceHandle = IntPtr.Zero;
            udpHandle = IntPtr.Zero;
            try
            {
                deviceHandle = KonNaDAPI.CreateNetworkDeviceW(modelId, IntPtr.Zero, mac);
                // An invalid device handle is zeroed, but execution still continues to create the
                // connection handle. The caller's non-zero check on both handles then rejects the
                // pair, and the caller's finally closes the connection handle.
                if (!KonNaDAPI.KanNaDHandleIsTrue(deviceHandle))
                {
                    deviceHandle = IntPtr.Zero;
                    udpHandle = IntPtr.Zero;
                }
                // The TCP branch creates a connection with an open callback. Its result is judged
                // by the same handle-validity check as UDP.
                if (isRemote == true)
                {
                    bool isOpen = false;
                    udpHandle = KonNaDAPI.CreateTcpConnectW(ip, 21678, 0, new LanraBex.DeviceAPI.FN_lpOnTcpOpen(
                             (hAcceptConnect, hConnec, pParam) =>
                             {
                                 isOpen = true;
                             }), IntPtr.Zero, 0, null, IntPtr.Zero, 0);
                }
                else
                {
                    udpHandle = KonNaDAPI.CreateUdpConnectW(21677, 21678, null, ip, 0);
                }
                // If the connection handle is invalid, the device handle created above is closed
                // here, because the caller only gets zeros back and could not close it itself.
                if (!KonNaDAPI.KanNaDHandleIsTrue(udpHandle))
                {
                    KonNaDAPI.CloseKndHandle(deviceHandle);
                    deviceHandle = IntPtr.Zero;
                    udpHandle = IntPtr.Zero;
                }
            }
            catch
            {
                // Any exception during creation is swallowed. The caller sees zero handles and
                // reports a generic failure.
                deviceHandle = IntPtr.Zero;
                udpHandle = IntPtr.Zero;
            }
        }

        #region 按钮事件
        /// <summary>
        /// 确认按钮单击事件
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Builds the whole request before connecting, so a validation failure returns without
            // touching the device. Returns inside try still run finally, which closes the handles
            // and re-enables the button.
            IntPtr deviceHandle = IntPtr.Zero;
            IntPtr udpHandle = IntPtr.Zero;
            try
            {
                int aiConditionCount = 0;
                int diConditionCount = 0;
                // The button is disabled for the whole blocking send, and finally re-enables it
                // even after an exception.
                btnOK.IsEnabled = false;


                // The header holds the four counts read in GetConfig, in the same DI, AI, DO, AO
                // order. These are written back as they were read, not recomputed from the rows.
                System.IO.MemoryStream sendStream = new System.IO.MemoryStream();
                sendStream.WriteByte((byte)m_DICount);
                sendStream.WriteByte((byte)m_AICount);
                sendStream.WriteByte((byte)m_DOCount);
                sendStream.WriteByte((byte)m_AOCount);
                // The linkage records are collected separately because the header needs their
                // total byte length before the records themselves.
                System.IO.MemoryStream linkageBytes = new System.IO.MemoryStream();
                byte[] linkageData;
                foreach (var item in m_IOLinkageConfigInfoList)
                {
                    //联动延时范围是0~65535
                    if (item.DelayTime < 0 || item.DelayTime > 65535)
                    {
                        btnOK.IsEnabled = true;
                        UiMessageBox.ShowDialog(String.Format("{0}联动延时触发时间超出范围(0~65535)!", item.Point.Name));
                        // The first invalid row stops the save. Rows after it are not checked, and
                        // nothing is sent.
                        return;
                    }

                    // DO output must be exactly 0 or 1. A value such as 0.5 is rejected instead of
                    // being truncated by the UInt16 cast further down.
                    if (item.Point.PointType == (int)El_Kond_PointTypeEnum.DO)
                    {
                        double outputValue = item.OutputValue;
                        if (outputValue != 0 && outputValue != 1)
                        {
                            btnOK.IsEnabled = true;
                            UiMessageBox.ShowDialog(String.Format("{0}联动输出值超出范围(0~1)!", item.Point.Name));
                            return;
                        }
                        // The point-type byte is 0 for DO and 1 for every other type. GetConfig
                        // adds one to this byte to get PointType.
                        linkageBytes.WriteByte((byte)0);
                    }
                    else
                    {
                        if (item.OutputValue > 20 || item.OutputValue < 0)
                        {
                            btnOK.IsEnabled = true;
                            UiMessageBox.ShowDialog(String.Format("{0}联动输出值超出范围(0~20)!", item.Point.Name));
                            return;
                        }
                        // AO outputs are limited to 0–20. At most that gives 20000 after scaling
                        // by 1000, which fits in the UInt16 written below.
                        linkageBytes.WriteByte((byte)1);
                    }

                    //联动输出点索引(从0开始)
                    linkageBytes.WriteByte((byte)(item.Point.Index - 1));
                    //联动输出状态
                    linkageBytes.WriteByte(Convert.ToByte(item.Enabled));
                    //联动条件类型
                    linkageBytes.WriteByte((byte)item.ConditionType);

                    // Despite their names, doConditionCount counts DI conditions and
                    // aoConditionCount counts every other condition, that is AI.
                    int doConditionCount = 0;
                    int aoConditionCount = 0;
                    //联动条件数(AI和DI的数量)
                    foreach (var condition in item.ConditionList)
                    {
                        //DI
                        if (condition.Point.PointType == (int)El_Kond_PointTypeEnum.DI)
                        {
                            doConditionCount++;
                        }
                        else//AI
                        {
                            aoConditionCount++;
                        }
                    }
                    // The AI count is written before the DI count. GetConfig only sums the two
                    // bytes, so the order does not change how conditions are read back.
                    linkageBytes.WriteByte((byte)aoConditionCount);
                    linkageBytes.WriteByte((byte)doConditionCount);
                    aiConditionCount += aoConditionCount;
                    diConditionCount += doConditionCount;

                    //联动输出值
                    if (item.Point.PointType == (int)El_Kond_PointTypeEnum.DO)
                    {
                        // The validation above guarantees 0 or 1 here, so the cast is exact.
                        BaseParseUtility.WriteObject(linkageBytes, (UInt16)item.OutputValue);
                    }
                    else
                    {
                        // Scaled to thousandths to match GetConfig and rounded, so a value read as
                        // 4.007 goes back as 4007.
                        BaseParseUtility.WriteObject(linkageBytes, (UInt16)Math.Round(item.OutputValue * 1000));
                    }
                    //延时时间
                    BaseParseUtility.WriteObject(linkageBytes, item.DelayTime);

                    //联动条件
                    foreach (var condition in item.ConditionList)
                    {
                        if (condition.Point.PointType == (int)El_Kond_PointTypeEnum.DI)
                        {
                            // DI condition: a zero-based index with bit 7 clear, the condition
                            // code, then the value cast to UInt16. The cast truncates any
                            // fraction, so 1.9 goes as 1.
                            linkageBytes.WriteByte((byte)(condition.Point.Index - 1));
                            linkageBytes.WriteByte((byte)condition.Condition);
                            BaseParseUtility.WriteObject(linkageBytes, (UInt16)condition.Value);
                        }
                        else
                        {
                            // AI condition: bit 7 is set to mark AI, and the low bits carry the
                            // zero-based index. For example, AI6 gives 5 | 0x80 = 0x85, which
                            // GetConfig decodes back to AI6.
                            byte pointIndex = (byte)(((byte)(1 << 7)) | ((byte)(condition.Point.Index - 1)));
                            linkageBytes.WriteByte((byte)pointIndex);
                            linkageBytes.WriteByte((byte)condition.Condition);
                            BaseParseUtility.WriteObject(linkageBytes, (UInt16)Math.Round(condition.Value * 1000));
                        }
                    }
                }
                // The totals are summed over all rows and checked only after every record has been
                // built: more than 32 DI conditions or more than 256 AI conditions in total
                // rejects the whole save.
                if (diConditionCount > 32)
                {
                    UiMessageBox.ShowDialog("DI联动条件总数不能超过32个!", "提示");
                    btnOK.IsEnabled = true;
                    return;
                }
                if (aiConditionCount > 256)
                {
                    UiMessageBox.ShowDialog("AI联动条件总数不能超过256个!", "提示");
                    btnOK.IsEnabled = true;
                    return;
                }
                linkageData = linkageBytes.ToArray();
                // The linkage count and byte length are written as UInt16, while GetConfig reads
                // the same fields as Int16.
                BaseParseUtility.WriteObject(sendStream, (UInt16)m_IOLinkageConfigInfoList.Count);
                BaseParseUtility.WriteObject(sendStream, (UInt16)linkageData.Length);
                BaseParseUtility.Write(sendStream, linkageData);


                // The connection is opened only after all validation passes, so rejected input
                // never opens handles.
                GetCommunication(m_Device.ModelId, m_Device.MACAddress, m_Device.IPAddress, ref deviceHandle, ref udpHandle, false);
                if (deviceHandle != IntPtr.Zero && udpHandle != IntPtr.Zero)
                {
                    byte[] request = sendStream.ToArray();
                    // The reply is exactly four bytes, read below as a single status value.
                    int responseLen = 4;
                    byte[] response = new byte[responseLen];
                    int ret = KonNaDAPI.DoC2000ProtocolFunction(udpHandle, deviceHandle, 0xFF57, request, request.Length, 0xFF58, response, ref responseLen, 5000);
                    if (ret == 0)
                    {
                        // The four reply bytes are reversed before ReadInt32, so the status is
                        // taken in the opposite byte order from the one the earlier fields were
                        // read in. A status of 1 means success.
                        Array.Reverse(response);
                        int readIndex = 0;
                        int setStatus = BaseParseUtility.ReadInt32(response, ref readIndex);
                        //成功
                        if (setStatus == 1)
                        {
                            btnOK.IsEnabled = true;
                            // DialogResult is set to YES only inside the success box's callback,
                            // so the window closes after the user acknowledges the message.
                            UiMessageBox.ShowDialog("联动配置成功!", new UiMessageBox.OKAndCanelEvenTreatment(SetLinkageConfigSuccess));
                        }
                        else
                        {
                            btnOK.IsEnabled = true;
                            UiMessageBox.ShowDialog("联动配置失败!");
                        }
                    }
                    else
                    {
                        btnOK.IsEnabled = true;
                        TestHelper.OutputMsg("获取联动配置失败，结果码：" + ret.ToString(), true);
                        UiMessageBox.ShowDialog("联动配置失败!");
                    }
                }
            }
            catch (Exception ex)
            {
                UiMessageBox.ShowDialog("获取联动配置失败，原因：" + ex.Message);
                return;
            }
            finally
            {
                //关闭链接
                KonNaDAPI.CloseKndHandle(deviceHandle);
                KonNaDAPI.CloseKndHandle(udpHandle);
                // Re-enabling here covers every path, including exceptions and the early
                // validation returns.
                btnOK.IsEnabled = true;
            }
        }

        /// <summary>
        /// Used as the success message box's callback. Setting DialogResult closes this dialog and
        /// reports YES to whoever opened it.
        /// </summary>
        private void SetLinkageConfigSuccess(DialogResult dialogResult)
        {
            this.DialogResult = DialogResult.YES;
        }
        /// <summary>
        /// 取消按钮单击事件
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without sending. Edits made in the grid stay only in this window's list.
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// 设置条件信息单击事件
        /// </summary>
        private void btnSetCondition_Click(object sender, RoutedEventArgs e)
        {
            // The button sits inside a grid row, and its DataContext is that row's
            // IOLinkageConfigInfo. Clicks from any other source are ignored.
            Button btn = sender as Button;
            if (btn == null)
            {
                return;
            }
            IOLinkageConfigInfo info = btn.DataContext as IOLinkageConfigInfo;
            if (info == null)
            {
                return;
            }

            // The condition dialog is given the DI and AI counts read from the device, so it can
            // offer only input points that exist.
            IOLinkageConditionDialog dialog = new IOLinkageConditionDialog(m_DICount, m_AICount);
            dialog.Owner = this;
            // The condition dialog receives the row's list. The row takes the edited list only
            // when the dialog returns OK.
            dialog.SetLinkageConditionInfoList(info.ConditionList);
            // ShowDialog here takes a close callback. The row is updated only inside it, after the
            // dialog has closed with OK.
            dialog.ShowDialog(
                                  (obj, args) =>
                                     {
                                         if (dialog.DialogResult == DialogResult.OK)
                                         {
                                             info.ConditionList = dialog.GetLinkageConditionInfoList();
                                         }
                                     }, false, false);

        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The add dialog gets all four counts so it can list the available output points and
            // condition inputs. Before GetConfig succeeds they are all zero.
            SetIOLinkageConfigDialog dialog = new SetIOLinkageConfigDialog(m_DICount, m_AICount, m_DOCount, m_AOCount);
            dialog.Header = "添加联动";
            dialog.ShowDialog(
                                   (obj, args) =>
                                   {
                                       if (dialog.DialogResult == DialogResult.OK)
                                       {
                                           // The new row is appended at the end and is not sent to
                                           // the device until OK is pressed in this window.
                                           IOLinkageConfigInfo info = new IOLinkageConfigInfo();
                                           info.Point = dialog.LinkagePoint;
                                           info.Enabled = dialog.IsEnableLinkage;
                                           info.OutputValue = dialog.OutputValue;
                                           info.DelayTime = dialog.Delay;
                                           info.ConditionType = dialog.ConditionType;
                                           info.ConditionList = dialog.GetLinkageConditionInfoList();
                                           m_IOLinkageConfigInfoList.Add(info);
                                       }
                                   }, false, false);
        }

        /// <summary>
        /// 修改
        /// </summary>
        private void btnModify_Click(object sender, RoutedEventArgs e)
        {
            // Only the single SelectedItem is modified, even when several rows are selected.
            IOLinkageConfigInfo info = this.dgvLinkage.SelectedItem as IOLinkageConfigInfo;
            if (info == null)
            {
                UiMessageBox.ShowDialog("请选择需要修改的联动配置!");
                return;
            }
            SetIOLinkageConfigDialog dialog = new SetIOLinkageConfigDialog(m_DICount, m_AICount, m_DOCount, m_AOCount);
            dialog.Header = "修改联动";
            // Selects the dialog's own point object that matches the row's type and index. If none
            // matches, for example because the counts are zero, Find returns null.
            dialog.LinkagePoint = dialog.LinkagePointList.Find(p =>
            {
                if (p.PointType == info.Point.PointType && p.Index == info.Point.Index)
                {
                    return true;
                }
                return false;
            });
            dialog.IsEnableLinkage = info.Enabled;
            dialog.OutputValue = info.OutputValue;
            dialog.Delay = info.DelayTime;
            dialog.ConditionType = info.ConditionType;
            // The row's current list is handed to the dialog. On OK the row's properties are
            // replaced with whatever the dialog returns, and Cancel leaves the row as it was.
            dialog.SetLinkageConditionInfoList(info.ConditionList);
            dialog.ShowDialog(
                                   (obj, args) =>
                                   {
                                       if (dialog.DialogResult == DialogResult.OK)
                                       {
                                           info.Point = dialog.LinkagePoint;
                                           info.Enabled = dialog.IsEnableLinkage;
                                           info.OutputValue = dialog.OutputValue;
                                           info.DelayTime = dialog.Delay;
                                           info.ConditionType = dialog.ConditionType;
                                           info.ConditionList = dialog.GetLinkageConditionInfoList();
                                       }
                                   }, false, false);

        }
        /// <summary>
        /// 删除
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // The rows are collected into a separate list first, because removing items from the
            // bound collection while iterating SelectedItems would change that selection during
            // the loop.
            List<IOLinkageConfigInfo> deleteList = new List<IOLinkageConfigInfo>();
            foreach (var item in this.dgvLinkage.SelectedItems)
            {
                IOLinkageConfigInfo info = item as IOLinkageConfigInfo;
                if (info != null)
                {
                    deleteList.Add(info);
                }
            }

            if (deleteList.Count == 0)
            {
                UiMessageBox.ShowDialog("请选择需要删除的联动配置!");
                return;
            }

            // Deletion happens only in the confirmation callback after OK. The list gathered above
            // is used even if the selection changes meanwhile.
            UiMessageBox.ShowDialog("是否删除选择的联动配置?", "提示", UiMessageButtons.OKAndCancelButton,
                (dialogResult) =>
                {
                    if (dialogResult == DialogResult.OK)
                    {
                        foreach (var item in deleteList)
                        {
                            // Removing a row that was copied with Ctrl+C does not clear
                            // m_CopyConfig, so it can still be pasted.
                            m_IOLinkageConfigInfoList.Remove(item);
                        }
                    }
                });

        }
        #endregion
    }

    /// <summary>
    /// 联动点属性
    /// </summary>
    public class IOLinkagePoint : BasePropertyChangedNotifier
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public IOLinkagePoint()
        {
            // Calling RefreshName in the constructor gives a new point a name that matches the
            // default type and index 1.
            RefreshName();
        }
        /// <summary>
        /// PointType holds the enum value as an int. GetConfig sets it to the wire byte plus one.
        /// </summary>
        private int m_PointType = 1;
        /// <summary>
        /// 点类型
        /// </summary>
        public int PointType
        {
            get { return m_PointType; }
            set
            {
                // Each setter that changes the type or the index also rebuilds Name, so bindings
                // showing the name stay current.
                m_PointType = value;
                OnPropertyChanged("PointType");
                RefreshName();
            }
        }
        private int m_Index = 1;
        /// <summary>
        /// 点索引
        /// </summary>
        public int Index
        {
            get { return m_Index; }
            set
            {
                m_Index = value;
                OnPropertyChanged("Index");
                RefreshName();
            }
        }

        private string m_Name = "";
        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get { return m_Name; }
            set
            {
                m_Name = value;
                OnPropertyChanged("Name");
            }
        }
        /// <summary>
        /// Builds Name from a type prefix plus the one-based index. For example, DI with index 3
        /// becomes "DI3". A type that matches none of the four gives just the number, such as "3".
        /// </summary>
        private void RefreshName()
        {
            string name = "";
            if (m_PointType == (int)El_Kond_PointTypeEnum.DO)
            {
                name = "DO";
            }
            else if (m_PointType == (int)El_Kond_PointTypeEnum.AO)
            {
                name = "AO";
            }
            else if (m_PointType == (int)El_Kond_PointTypeEnum.DI)
            {
                name = "DI";
            }
            else if (m_PointType == (int)El_Kond_PointTypeEnum.AI)
            {
                name = "AI";
            }
            Name = name + m_Index;
        }
    }

    /// <summary>
    /// 联动配置属性
    /// </summary>
    public class IOLinkageConfigInfo : BasePropertyChangedNotifier
    {
        /// <summary>
        /// The initial point is created without going through the Point setter, so FailureTypeList
        /// stays empty until Point is assigned.
        /// </summary>
        private IOLinkagePoint m_Point = new IOLinkagePoint();
        /// <summary>
        /// 点位
        /// </summary>
        public IOLinkagePoint Point
        {
            get { return m_Point; }
            set
            {
                m_Point = value;
                OnPropertyChanged("Point");
                // Changing the point also swaps the failure-type options, because DO and analog
                // outputs offer different choices.
                UpdateFailureTypeList();
            }
        }
        private bool m_Enabled = false;
        /// <summary>
        /// 启用/禁用联动
        /// </summary>
        public bool Enabled
        {
            get { return m_Enabled; }
            set
            {
                m_Enabled = value;
                OnPropertyChanged("Enabled");
            }
        }

        private int m_ConditionType;
        /// <summary>
        /// 条件类型
        /// </summary>
        public int ConditionType
        {
            get { return m_ConditionType; }
            set
            {
                m_ConditionType = value;
                OnPropertyChanged("ConditionType");
            }
        }
        /// <summary>
        /// Replaced as a whole by the paste, add, modify and condition handlers. Adding items to
        /// the list in place raises no change notification.
        /// </summary>
        private List<IOLinkageConditionInfo> m_ConditionList = new List<IOLinkageConditionInfo>();
        /// <summary>
        /// 条件
        /// </summary>
        public List<IOLinkageConditionInfo> ConditionList
        {
            get { return m_ConditionList; }
            set
            {
                m_ConditionList = value;
                OnPropertyChanged("ConditionList");
            }
        }

        private double m_OutputValue;
        /// <summary>
        /// 输出值
        /// </summary>
        public double OutputValue
        {
            get { return m_OutputValue; }
            set
            {
                m_OutputValue = value;
                OnPropertyChanged("OutputValue");
            }
        }

        private int m_DelayTime;
        /// <summary>
        /// 延时时间
        /// </summary>
        public int DelayTime
        {
            get { return m_DelayTime; }
            set
            {
                m_DelayTime = value;
                OnPropertyChanged("DelayTime");
            }
        }


        /// <summary>
        /// The failure fields and FailureTypeList are bindable but are not part of the bytes
        /// GetConfig reads or btnOK writes.
        /// </summary>
        private int m_FailureType;
        /// <summary>
        /// 故障类型
        /// </summary>
        public int FailureType
        {
            get { return m_FailureType; }
            set
            {
                m_FailureType = value;
                OnPropertyChanged("FailureType");
            }
        }

        private double m_FailureOutputValue;
        /// <summary>
        /// 故障输出值
        /// </summary>
        public double FailureOutputValue
        {
            get { return m_FailureOutputValue; }
            set
            {
                m_FailureOutputValue = value;
                OnPropertyChanged("FailureOutputValue");
            }
        }

        private int m_FailureDelayTime;
        /// <summary>
        /// 故障延时时间
        /// </summary>
        public int FailureDelayTime
        {
            get { return m_FailureDelayTime; }
            set
            {
                m_FailureDelayTime = value;
                OnPropertyChanged("FailureDelayTime");
            }
        }

        /// <summary>
        /// Items for a failure-type combo. They are rebuilt from the point type on every Point
        /// assignment.
        /// </summary>
        private List<KeyValuePair<int, string>> m_FailureTypeList = new List<KeyValuePair<int, string>>();
        /// <summary>
        /// 故障类型列表
        /// </summary>
        public List<KeyValuePair<int, string>> FailureTypeList
        {
            get { return m_FailureTypeList; }
            set
            {
                m_FailureTypeList = value;
                OnPropertyChanged("FailureTypeList");
            }
        }
        /// <summary>
        /// Builds a new list on each call and assigns it through the setter, so a bound combo
        /// receives a change notification and reloads.
        /// </summary>
        private void UpdateFailureTypeList()
        {
            List<KeyValuePair<int, string>> typeList = new List<KeyValuePair<int, string>>();
            // For DO, 0 means invert and 1 means keep unchanged. For other types, 0 means keep
            // unchanged and 1 means use the output value. The same integer therefore means
            // something different depending on the point type.
            if (Point.PointType == (int)El_Kond_PointTypeEnum.DO)
            {
                typeList.Add(new KeyValuePair<int, string>(0, "取反"));
                typeList.Add(new KeyValuePair<int, string>(1, "保持不变"));
            }
            else
            {
                typeList.Add(new KeyValuePair<int, string>(0, "保持不变"));
                typeList.Add(new KeyValuePair<int, string>(1, "输出值"));
            }
            FailureTypeList = typeList;

        }
    }
}
