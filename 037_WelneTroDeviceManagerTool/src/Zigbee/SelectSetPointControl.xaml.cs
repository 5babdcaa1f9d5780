/*
 * Drop-down variant of the point-setting control. On first load it fills ValueList with the key
 * and text pairs that the point configuration lists for this control's PointIndex, and it disables
 * the combo box when IsReadOnly is set. The set button refuses to proceed without a selection and
 * otherwise raises SettingPointValue.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LanraBex.Windows;

namespace WelneTro.DeviceManagerTool.Zigbee
{
    /// <summary>
    /// SelectSetPointControl.xaml 的交互逻辑
    /// </summary>
    public partial class SelectSetPointControl : BaseSetPointControl
    {
        /// <summary>
        /// Registered with a null default, and the constructor gives each instance its own
        /// collection; a collection default in metadata would be shared by every instance.
        /// </summary>
        public static readonly DependencyProperty ValueListProperty = DependencyProperty.Register("ValueList", typeof(ObservableCollection<KeyValuePair<long, string>>), typeof(SelectSetPointControl), new PropertyMetadata(null));

        public ObservableCollection<KeyValuePair<long, string>> ValueList
        {
            get { return (ObservableCollection<KeyValuePair<long, string>>)GetValue(ValueListProperty); }
            set { SetValue(ValueListProperty, value); }
        }


        public SelectSetPointControl()
        {
            InitializeComponent();
            this.ValueList = new ObservableCollection<KeyValuePair<long, string>>();
            this.Loaded += SelectSetPointControl_Loaded;
        }

        private void SelectSetPointControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Unhooking makes the lookup run once, even if Loaded fires again after the control is
            // re-added to a visual tree, so ValueList is not filled twice.
            this.Loaded -= SelectSetPointControl_Loaded;
            // PointIndex must already be set when Loaded fires; if no point is found, ValueList
            // stays empty.
            DevicePointModel devicePointModel = DevicePointConfigManager.Single.GetDevicePoint(13077, this.PointIndex);
            if (devicePointModel != null)
            {
                if (devicePointModel.DynamicPointOrValuePoint != null && devicePointModel.DynamicPointOrValuePoint.Count > 0)
                {
                    foreach (var item in devicePointModel.DynamicPointOrValuePoint)
                    {
                        ValueList.Add(new KeyValuePair<long, string>(item.Key, item.Value));
                    }
                }
            }

            // Read-only state is applied only at load; setting IsReadOnly later does not enable or
            // disable the combo box here.
            if (IsReadOnly)
            {
                this.cmbValue.IsEnabled = false;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is chosen; the user gets a message and no event is
            // raised.
            if (cmbValue.SelectedIndex < 0)
            {
                UiMessageBox.ShowDialog("请选择需要设置的值!", null);
                return;
            }

            //触发按钮点击
            OnSettingPointValue();
        }
    }
}
