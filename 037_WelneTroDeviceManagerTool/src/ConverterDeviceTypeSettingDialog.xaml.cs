/*
 * Lists the device types stored on a converter device and lets the user add, rename and delete
 * them. On first load the list is fetched on a thread-pool thread and copied, on the UI thread,
 * into an observable collection bound to the grid. Add and rename open
 * SetConverterDeviceTypeDialog with a slot index and, on OK, write the dialog's FullName back into
 * the collection. Delete asks for confirmation, calls ConverterHelper and removes only the entries
 * the helper returns. The device and remote flag given to the constructor are passed unchanged to
 * every helper call and child dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LanraBex.Windows;
using WelneTro.Utility.MultiLanguage;
using System.Threading;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// ConverterDeviceTypeSettingDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ConverterDeviceTypeSettingDialog : BasePopupDialog
    {
        /// <summary>
        /// 设备
        /// </summary>
        private NetDevice m_Device;

        /// <summary>
        /// 设备类型信息
        /// </summary>
        private ObservableCollection<Converter.ConverterDeviceTypeInfo> m_DeviceTypeInfoList = new ObservableCollection<Converter.ConverterDeviceTypeInfo>();
             
        /// <summary>
        /// 是否远程设置
        /// </summary>
        private bool m_IsRemote;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="device">设备</param>
        /// <param name="isRemote">是否远程设置</param>
        public ConverterDeviceTypeSettingDialog(NetDevice device, bool isRemote = false)
        {
            this.InitializeComponent();

            this.Header = MultiLanguageHelper.GetMultiLanguage("设备类型管理");

            m_Device = device;
            m_IsRemote = isRemote;

            // Binding the collection here means every later Add or Remove on it shows up in the
            // grid without rebinding.
            dgvDeviceTypeList.ItemsSource = m_DeviceTypeInfoList;

            // The device query is deferred until the dialog raises Loaded instead of running
            // inside the constructor.
            this.Loaded += ConverterDeviceTypeSettingDialog_Loaded;
        }

        /// <summary>
        /// 设备类型管理对话框Loaded事件
        /// </summary>
        /// <param name="sender">事件的源</param>
        /// <param name="e">事件数据</param>
        private void ConverterDeviceTypeSettingDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes the query run only on the first Loaded, so a repeated
            // Loaded event cannot append the list twice.
            this.Loaded -= ConverterDeviceTypeSettingDialog_Loaded;

            // The device query runs off the UI thread so the dialog stays responsive while it
            // waits for the result.
            ThreadPool.QueueUserWorkItem((obj) =>
                {
                    List<Converter.ConverterDeviceTypeInfo> list = Converter.ConverterHelper.Single.GetDeviceTypeList(m_Device.ModelId, m_Device.MACAddress, m_Device.IPAddress, m_IsRemote);

                    // A null or empty result leaves the grid empty and shows no message.
                    if (list != null && list.Count > 0)
                    {
                        // The collection feeds the grid, so it is filled through the Dispatcher on
                        // the UI thread rather than from the worker thread.
                        this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                //绑定列表
                                foreach (Converter.ConverterDeviceTypeInfo t in list)
                                {
                                    m_DeviceTypeInfoList.Add(t);
                                }
                            }));
                    }
                });
        }

        /// <summary>
        /// 取消按钮Click事件
        /// </summary>
        /// <param name="sender">事件的源</param>
        /// <param name="e">事件数据</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// 修改按钮Click事件
        /// </summary>
        /// <param name="sender">事件的源</param>
        /// <param name="e">事件数据</param>
        private void btnModify_Click(object sender, RoutedEventArgs e)
        {
            // Only one entry is edited; with several rows selected, SelectedItem yields just one
            // of them.
            if (!(dgvDeviceTypeList.SelectedItem is Converter.ConverterDeviceTypeInfo info))
            {
                UiMessageBox.ShowDialog("请选择需要修改的设备类型!");

                return;
            }

            //设置选择目标设备类型对话框
            SetConverterDeviceTypeDialog dialog = new SetConverterDeviceTypeDialog(m_Device, info.Index, info, m_IsRemote);

            // The callback runs when the child dialog closes, and only an OK result renames the
            // existing entry in place, keeping its Index.
            dialog.ShowDialog((obj, arg) =>
                {
                    if (dialog.DialogResult == DialogResult.OK)
                    {
                        //更新列表
                        info.Name = dialog.FullName;
                    }
                }, false, false);
        }

        /// <summary>
        /// 添加按钮Click事件
        /// </summary>
        /// <param name="sender">事件的源</param>
        /// <param name="e">事件数据</param>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The device holds at most 8 types, in slots 0 to 7, so a full list stops here before
            // any dialog opens.
            if (m_DeviceTypeInfoList.Count >= 8)
            {
                UiMessageBox.ShowDialog("最多只能添加8个设备类型!");

                return;
            }

            // The loop picks the lowest slot from 0 to 7 that no entry's Index uses; for example
            // entries with Index 0, 1 and 3 give index 2, and an empty list gives 0.
            int index = 0;

            for (int i = 0; i < 8; i++)
            {
                if (m_DeviceTypeInfoList.Count == 0)
                {
                    index = i;

                    break;
                }

                Converter.ConverterDeviceTypeInfo info = null;

                foreach (Converter.ConverterDeviceTypeInfo info2 in m_DeviceTypeInfoList)
                {
                    if (info2.Index == i)
                    {
                        info = info2;

                        break;
                    }
                }

                // No entry owns slot i, so i becomes the slot for the new type.
                if (info == null)
                {
                    index = i;

                    break;
                }
            }

            //设置选择目标设备类型对话框
            SetConverterDeviceTypeDialog dialog = new SetConverterDeviceTypeDialog(m_Device, index, null, m_IsRemote);

            // On OK a new entry with the chosen slot and the dialog's FullName is appended; on
            // cancel nothing is added and the slot stays free.
            dialog.ShowDialog((obj, arg) =>
            {
                if (dialog.DialogResult == DialogResult.OK)
                {
                    //更新列表
                    Converter.ConverterDeviceTypeInfo info = new Converter.ConverterDeviceTypeInfo();

                    info.Index = index;
                    info.Name = dialog.FullName;

                    m_DeviceTypeInfoList.Add(info);
                }
            }, false, false);
        }

        /// <summary>
        /// 删除按钮Click事件
        /// </summary>
        /// <param name="sender">事件的源</param>
        /// <param name="e">事件数据</param>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            List<Converter.ConverterDeviceTypeInfo> deleteList = new List<Converter.ConverterDeviceTypeInfo>();

            // Every selected row of the expected type is gathered, so several types can be deleted
            // in one request.
            foreach (var item in dgvDeviceTypeList.SelectedItems)
            {
                if(item is Converter.ConverterDeviceTypeInfo info)
                {
                    deleteList.Add(info);
                }
            }

            if (deleteList.Count == 0)
            {
                UiMessageBox.ShowDialog("请选择需要删除的设备类型!");

                return;
            }

            UiMessageBox.ShowDialog("是否删除选择的设备类型?", "提示", UiMessageButtons.OKCancel,
              (obj) =>
              {
                  // Runs when the confirmation box closes, and deletes only on an OK result.
                  if (obj == DialogResult.OK)
                  {
                      List<Converter.ConverterDeviceTypeInfo> list = new List<Converter.ConverterDeviceTypeInfo>();
                      Converter.ConverterDeviceTypeInfo info1 = null;

                      // The helper reports the entries it removed through list and, on failure,
                      // may set info1 to the entry that could not be deleted.
                      if (Converter.ConverterHelper.Single.DeleteDeviceType(m_Device.ModelId, m_Device.MACAddress, m_Device.IPAddress, deleteList, ref list, ref info1, m_IsRemote))
                      {
                          // Only entries returned by the helper are removed from the grid; any
                          // other selected rows stay listed.
                          foreach (Converter.ConverterDeviceTypeInfo info in list)
                          {
                              m_DeviceTypeInfoList.Remove(info);
                          }

                          UiMessageBox.ShowDialog("删除成功!");
                      }
                      else
                      {
                          // On failure the message names the failing entry when the helper
                          // supplies one, and is generic otherwise.
                          if(info1 != null)
                          {
                              UiMessageBox.ShowDialog(string.Format("删除[{0}]失败!", info1.Name));
                          }
                          else
                          {
                              UiMessageBox.ShowDialog("删除失败!");
                          }
                      }
                  }
              });
        }
    }
}
