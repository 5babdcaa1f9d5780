using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LanraBex.Windows;
using WelneTro.DeviceManagerTool.DevicePointControl;
using WelneTro.Utility.MultiLanguage;

namespace WelneTro.DeviceManagerTool.Dialog
{
    /// <summary>
    /// 串口IO设备设置：列出设备可控制（可写）的测点，选中后经测点设置对话框写入设备
    /// </summary>
    public class SerialPortDeviceSettingDialog : BasePopupDialog
    {
        private SerialPortDevice m_Device;
        private ListView m_PointListView;

        public SerialPortDeviceSettingDialog(SerialPortDevice device, List<DevicePointModel> devicePointList)
        {
            m_Device = device;
            this.Header = MultiLanguageHelper.GetMultiLanguage("Common.DeviceSetting");
            this.Width = 600;
            this.Height = 450;
            Init(devicePointList.Where(p => p.IsCanControl).ToList());
        }

        private void Init(List<DevicePointModel> settingPointList)
        {
            Grid grid = new Grid();
            grid.Margin = new Thickness(5);
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            GridView gridView = new GridView();
            gridView.Columns.Add(new GridViewColumn() { Header = MultiLanguageHelper.GetMultiLanguage("Common.DevicePointName"), DisplayMemberBinding = new System.Windows.Data.Binding("DevicePointName"), Width = 220 });
            gridView.Columns.Add(new GridViewColumn() { Header = MultiLanguageHelper.GetMultiLanguage("Common.DevicePointValue"), DisplayMemberBinding = new System.Windows.Data.Binding("DevicePointValue"), Width = 180 });
            gridView.Columns.Add(new GridViewColumn() { Header = MultiLanguageHelper.GetMultiLanguage("Common.DevicePointUnit"), DisplayMemberBinding = new System.Windows.Data.Binding("DevicePointUnit"), Width = 100 });
            m_PointListView = new ListView();
            m_PointListView.View = gridView;
            m_PointListView.SelectionMode = SelectionMode.Single;
            m_PointListView.ItemsSource = settingPointList;
            m_PointListView.MouseDoubleClick += (sender, e) => SettingSelectedPoint();
            grid.Children.Add(m_PointListView);

            StackPanel buttonPanel = new StackPanel();
            buttonPanel.Orientation = Orientation.Horizontal;
            buttonPanel.HorizontalAlignment = HorizontalAlignment.Right;
            buttonPanel.Margin = new Thickness(0, 5, 0, 0);
            Grid.SetRow(buttonPanel, 1);

            Button btnSetting = new Button();
            btnSetting.Content = MultiLanguageHelper.GetMultiLanguage("Common.Setting");
            btnSetting.MinWidth = 75;
            btnSetting.Margin = new Thickness(5, 0, 0, 0);
            btnSetting.Click += (sender, e) => SettingSelectedPoint();
            buttonPanel.Children.Add(btnSetting);

            Button btnClose = new Button();
            btnClose.Content = MultiLanguageHelper.GetMultiLanguage("Common.Close");
            btnClose.MinWidth = 75;
            btnClose.Margin = new Thickness(5, 0, 0, 0);
            btnClose.IsCancel = true;
            btnClose.Click += (sender, e) => { this.DialogResult = LanraBex.Windows.DialogResult.Cancel; };
            buttonPanel.Children.Add(btnClose);
            grid.Children.Add(buttonPanel);

            this.Content = grid;
        }

        /// <summary>
        /// 设置选中的测点（经串口通讯写入设备）
        /// </summary>
        private void SettingSelectedPoint()
        {
            DevicePointModel devicePoint = m_PointListView.SelectedItem as DevicePointModel;
            if (devicePoint == null)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.PleaseSelectDevicePoint"));
                return;
            }
            DevicePointControlManager.Single.ShowDevicePointControlDialog(m_Device, devicePoint);
        }
    }
}
