/*
 * Keeps a grid of channel devices, where each row is a pair of device type (key) and address
 * (value). SetDevice replaces the rows. GetDevice reads them back in display order as a new list.
 * The add and delete buttons edit the rows in place, using AddChannelDeviceDialog and a yes/no
 * prompt.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using LanraBex.Windows;
using LanraBex.Windows.Controls;
using WelneTro.Utility.MultiLanguage;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// ChannelSettingControl.xaml 的交互逻辑
    /// </summary>
    public partial class ChannelSettingControl : UserControl
    {
        public ChannelSettingControl()
        {
            InitializeComponent();
        }

        public void SetDevice(List<KeyValuePair<uint, uint>> deviceList)
        {
            // Clears the rows first, so an empty list leaves an empty grid.
            dgDeviceList.Items.Clear();

            foreach (var item in deviceList)
            {
                dgDeviceList.Items.Add(item);
            }
        }

        public List<KeyValuePair<uint, uint>> GetDevice()
        {
            List<KeyValuePair<uint, uint>> list = new List<KeyValuePair<uint, uint>>();
            for (int i = 0; i < dgDeviceList.Items.Count; i++)
            {
                // Each row is expected to be the pair type stored by SetDevice or btnAdd_Click;
                // any other item would make this cast throw.
                KeyValuePair<uint, uint> deviceItem = (KeyValuePair<uint, uint>)dgDeviceList.Items[i];
                list.Add(deviceItem);
            }

            return list;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {

            // Adding is allowed while there are 31 or fewer rows, so the button stops at 32.
            // SetDevice does not apply this limit.
            if (dgDeviceList.Items.Count > 31)
            {
                MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("Common.DeivceCountErrorTip"));
                return;
            }

            AddChannelDeviceDialog dialog = new AddChannelDeviceDialog();

            if (dialog.ShowDialog().GetValueOrDefault())
            {
                dgDeviceList.Items.Add(new KeyValuePair<uint, uint>(
                    dialog.DeviceType,
                    dialog.DeviceAddress));
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (dgDeviceList.SelectedItems.Count > 0)
            {
                if (MessageBox.Show(
                    MultiLanguageHelper.GetMultiLanguage("Common.IsDeleteSelectDevice"),
                    MultiLanguageHelper.GetMultiLanguage("Common.AppTitle"),
                    MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // Selected items are copied first, because removing from Items also changes
                    // SelectedItems, which would break the enumeration.
                    List<object> deleteItems = new List<object>();
                    foreach (var deleteItem in dgDeviceList.SelectedItems)
                    {
                        deleteItems.Add(deleteItem);
                    }

                    foreach (var item in deleteItems)
                    {
                        dgDeviceList.Items.Remove(item);
                    }
                }
            }
        }
    }
}
