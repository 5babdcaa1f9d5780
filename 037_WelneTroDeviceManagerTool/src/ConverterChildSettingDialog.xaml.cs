/*
 * Edits the child-device table of a converter device: loading fetches the device-type list and the
 * stored child entries through ConverterHelper.Single on a thread-pool thread. It fills the grid's
 * type and channel combo columns and the bound row collection through the Dispatcher. Add and
 * Delete change that collection directly, and the grid edits its rows in place. OK renumbers and
 * validates every row, then writes the whole list back in one SetChildDeviceInfoList call. Every
 * ConverterHelper call receives the device's ModelId, MACAddress and IPAddress plus the remote
 * flag given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

using LanraBex.Entity;
using LanraBex.DeviceAPI;
using LanraBex.Message;
using LanraBex.Windows;
using LanraBex.Windows.Controls;
using LanraBex.GPRSDTUService.DTUCommunication;

using WelneTro.DeviceManagerTool;
using WelneTro.DeviceManagerTool.Converter;
using WelneTro.Communication;
using WelneTro.DataSerialization;
using WelneTro.Utility.MultiLanguage;

namespace WelneTro.DeviceManagerTool
{
    public partial class ConverterChildSettingDialog : BasePopupDialog
    {
        /// <summary>
        /// Supplies ModelId, MACAddress and IPAddress to every ConverterHelper call, and ModelId
        /// also picks the channel count; m_IsRemote is forwarded unchanged to those calls.
        /// </summary>
        NetDevice m_Device = null;
        bool m_IsRemote = false;

        /// <summary>
        /// Single source of rows for the grid; its order becomes each row's Index when OK is
        /// pressed, so the stored order follows the grid order.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<ConverterChildDeviceInfo> m_ConverterChildDeviceInfoList = new System.Collections.ObjectModel.ObservableCollection<ConverterChildDeviceInfo>();

        public ConverterChildSettingDialog(NetDevice device,bool isRemote = false)
        {
            InitializeComponent();
            this.Header = MultiLanguageHelper.GetMultiLanguage("子设备配置");
            this.m_Device = device;
            this.m_IsRemote = isRemote;
            // Bound once here, so rows added later from the dispatcher callback or by Add appear
            // without rebinding.
            this.dgvDeviceList.ItemsSource = m_ConverterChildDeviceInfoList;
            this.Loaded += ConverterChildSettingDialog_Loaded;
        }

        private void ConverterChildSettingDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes the device queries run only for the first Loaded event, even if
            // the dialog is loaded again.
            this.Loaded -= ConverterChildSettingDialog_Loaded;
            // Both device queries block, so they run on a pool thread; every UI change below goes
            // back through the Dispatcher.
            System.Threading.ThreadPool.QueueUserWorkItem((obj) => {
                //获取设备类型列表
                List<ConverterDeviceTypeInfo> deviceTypeInfoList = ConverterHelper.Single.GetDeviceTypeList(this.m_Device.ModelId, this.m_Device.MACAddress, this.m_Device.IPAddress, m_IsRemote);
                // Invoke waits until the combo columns have their item sources, so they are in
                // place before the child list is even requested.
                this.Dispatcher.Invoke(new Action(() => {
                    List<KeyValuePair<int, string>> selectDeviceTypeList = new List<KeyValuePair<int, string>>();
                    foreach (ConverterDeviceTypeInfo deviceTypeInfo in deviceTypeInfoList)
                    {
                        // Types with a blank name are left out of the choices, so their Index
                        // values cannot be picked for a row.
                        if (!string.IsNullOrWhiteSpace(deviceTypeInfo.Name))
                        {
                            selectDeviceTypeList.Add(new KeyValuePair<int, string>(deviceTypeInfo.Index, deviceTypeInfo.Name));
                        }
                    }
                    this.deviceTypeColumn.ItemsSource = selectDeviceTypeList;

                    //根据设备型号设置通道显示个数
                    int maxChannel = 10;
                    // Channel count depends on the model: 772 offers 8, 773 and 774 offer 4, and
                    // every other model offers 10.
                    if (this.m_Device.ModelId == 772)
                    {
                        maxChannel = 8;
                    }
                    else if (this.m_Device.ModelId == 773
                        || this.m_Device.ModelId == 774)
                    {
                        maxChannel = 4;
                    }
                    List<KeyValuePair<int, string>> selectChannelList = new List<KeyValuePair<int, string>>();
                    // Keys run from 1 to maxChannel, so 0 is never offered; OK treats Channel 0 as
                    // "not chosen". For example, model 773 yields (1,"1") to (4,"4").
                    for (int i = 1; i <= maxChannel; i++)
                    {
                        selectChannelList.Add(new KeyValuePair<int, string>(i, i.ToString()));
                    }
                    this.channelColumn.ItemsSource = selectChannelList;
                }));
                //获取子设备列表
                Dictionary<int, ConverterChildDeviceInfo> deviceSetList = ConverterHelper.Single.GetChildDeviceInfoList(this.m_Device.ModelId, this.m_Device.MACAddress, this.m_Device.IPAddress,m_IsRemote);

                this.Dispatcher.BeginInvoke(new Action(() => {
                    // An empty dictionary is taken as a failed read and adds no rows.
                    if (deviceSetList.Count == 0)
                    {
                        UiMessageBox.ShowDialog("获取子设备配置失败!");
                        return;
                    }
                    foreach (var pair in deviceSetList)
                    {
                        // Entries whose Address, Channel, Id and DeviceType are all zero are
                        // treated as unused slots and hidden; an entry with any one of them
                        // non-zero, for example only Id set, is shown.
                        if (pair.Value.Address != 0 || pair.Value.Channel != 0 || pair.Value.Id != 0 || pair.Value.DeviceType != 0)
                        {
                            this.m_ConverterChildDeviceInfoList.Add(pair.Value);
                        }
                    }
                }));
            });
        }
        /// <summary>
        /// 确定
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            //检查数据的有效性
            Dictionary<int, List<int>> channelAndAddress = new Dictionary<int, List<int>>();
            // Index is rewritten with the zero-based grid position before each row is checked, so
            // error messages and the saved list use the current order.
            int index = 0;
            foreach (ConverterChildDeviceInfo converterChildDevice in this.m_ConverterChildDeviceInfoList)
            {
                converterChildDevice.Index = index;
                index++;
                if (converterChildDevice.Channel == 0)
                {
                    UiMessageBox.ShowDialog("请选择通道号!");
                    return;
                }
                // Addresses must be 1 to 255; 0 or 256 stops the save and names the row's Index.
                if (converterChildDevice.Address <= 0 || converterChildDevice.Address > 255)
                {
                    UiMessageBox.ShowDialog(string.Format("序号[{0}]设备地址超出范围(1~255)!",converterChildDevice.Index));
                    return;
                }
                if (converterChildDevice.Channel != 0 && converterChildDevice.Address != 0)
                {
                    List<int> addressList = null;
                    // channelAndAddress records the addresses already used per channel. The same
                    // address may appear on different channels, but not twice on one: rows (1,5)
                    // and (2,5) pass, while (1,5) and (1,5) are rejected.
                    if (channelAndAddress.TryGetValue(converterChildDevice.Channel, out addressList))
                    {
                        if (addressList.Contains(converterChildDevice.Address))
                        {
                            UiMessageBox.ShowDialog(string.Format("通道[{0}]地址[{1}]重复!", converterChildDevice.Channel, converterChildDevice.Address));
                            return;
                        }
                        addressList.Add(converterChildDevice.Address);
                    }
                    else
                    {
                        addressList = new List<int>();
                        addressList.Add(converterChildDevice.Address);
                        channelAndAddress.Add(converterChildDevice.Channel, addressList);
                    }
                }
                // Only a negative DeviceType counts as unselected; 0 passes this check.
                if (converterChildDevice.DeviceType < 0)
                {
                    UiMessageBox.ShowDialog("请选择设备类型!");
                    return;
                }
            }
            // ToList hands the helper a copy of the rows. The call runs on the UI thread, and the
            // dialog waits for its true/false result.
            if (ConverterHelper.Single.SetChildDeviceInfoList(this.m_Device.ModelId, this.m_Device.MACAddress, this.m_Device.IPAddress, this.m_ConverterChildDeviceInfoList.ToList(),m_IsRemote))
            {
                UiMessageBox.ShowDialog("设置成功!", new UiMessageBox.OKAndCanelEvenTreatment((dialogResult) => {
                    // The result is set from the message box callback, so it happens only after
                    // the user dismisses the success message.
                    this.DialogResult = LanraBex.Windows.DialogResult.None;
                }));
            }
            else
            {
                UiMessageBox.ShowDialog("设置失败!");
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = LanraBex.Windows.DialogResult.Cancel;
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Selected rows are copied first, so the collection is changed only after
            // SelectedItems has been fully enumerated.
            List<ConverterChildDeviceInfo> deleteList = new List<ConverterChildDeviceInfo>();
            if (this.dgvDeviceList.SelectedItems != null)
            {
                foreach (object selectItem in this.dgvDeviceList.SelectedItems)
                {
                    ConverterChildDeviceInfo deviceInfo = selectItem as ConverterChildDeviceInfo;
                    if (deviceInfo != null)
                    {
                        deleteList.Add(deviceInfo);
                    }
                }
            }
            if (deleteList.Count == 0)
            {
                UiMessageBox.ShowDialog(("请选择需要删除的子设备!"));
                return;
            }
            // Rows are removed only when the confirmation returns OK; the list captured above is
            // what gets removed.
            UiMessageBox.ShowDialog(("是否删除选择的子设备?"), "提示", UiMessageButtons.OKCancel, (dialogResult) => {
                if (dialogResult == LanraBex.Windows.DialogResult.OK)
                {
                    foreach (ConverterChildDeviceInfo converterChildDevice in deleteList)
                    {
                        this.m_ConverterChildDeviceInfoList.Remove(converterChildDevice);
                    }
                }
            });
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The grid holds at most 32 child devices; a 33rd Add is refused with a message.
            if (m_ConverterChildDeviceInfoList.Count >= 32)
            {
                UiMessageBox.ShowDialog(("最多只能添加32个子设备!"));
                return;
            }
            this.m_ConverterChildDeviceInfoList.Add(new ConverterChildDeviceInfo());
        }		
    }
}
