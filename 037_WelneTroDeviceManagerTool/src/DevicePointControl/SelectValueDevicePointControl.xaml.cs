/*
 * Offers a fixed set of integer choices for a point and returns the chosen key. The items and
 * selection come from the caller, as in DevicePointControlDialog. On first load they are replaced
 * from the point's DynamicPointOrValuePoint when that holds entries. GetDevicePointValue returns
 * SelectedValue as a boxed int.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace WelneTro.DeviceManagerTool.DevicePointControl
{
    /// <summary>
    /// SelectValueDevicePointControl.xaml 的交互逻辑
    /// </summary>
    public partial class SelectValueDevicePointControl : BaseDevicePointControl
    { 
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="devicePoint"></param>
        public SelectValueDevicePointControl(DevicePointModel devicePoint)
            : base(devicePoint)
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(SelectValueDevicePointControl_Loaded);
        }

        public int SelectedValue
        {
            get { return (int)GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        public List<KeyValuePair<int, string>> ValueItemsSource
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(ValueItemsSourceProperty); }
            set { SetValue(ValueItemsSourceProperty, value); }
        }

        /// <summary>
        /// This constructor neither loads the XAML nor hooks Loaded.
        /// </summary>
        public SelectValueDevicePointControl()
        {
        }

        /// <summary>
        /// SelectedValue 依赖属性
        /// </summary>
        public static readonly DependencyProperty SelectedValueProperty =
            DependencyProperty.Register("SelectedValue", typeof(int), typeof(SelectValueDevicePointControl),
                new UIPropertyMetadata(0));

        /// <summary>
        /// 值下拉列表
        /// </summary>
        public static readonly DependencyProperty ValueItemsSourceProperty =
            DependencyProperty.Register("ValueItemsSource", typeof(List<KeyValuePair<int, string>>),
                typeof(SelectValueDevicePointControl), new UIPropertyMetadata(null));

        void SelectValueDevicePointControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(SelectValueDevicePointControl_Loaded);

            SetDevicePointControlParam();
        }

        /// <summary>
        /// 获取测点值
        /// </summary>
        /// <returns></returns>
        public override object GetDevicePointValue()
        {
            // No validation happens here: the value is the key of the chosen item, or the default
            // 0 if no selection was ever set.
            return this.SelectedValue;
        }

        /// <summary>
        /// 设置控件
        /// </summary>
        private void SetDevicePointControlParam()
        {
            // 设置动态点映射的枚举或者值索引点
            if (this.CurrentDevicePoint != null && 
                this.CurrentDevicePoint.DynamicPointOrValuePoint != null && 
                this.CurrentDevicePoint.DynamicPointOrValuePoint.Count > 0)
            {
                // The entries are copied into a new list, so the control does not hold the point's
                // own collection.
                List<KeyValuePair<int, string>> items = new List<KeyValuePair<int, string>>();
                foreach (KeyValuePair<int, string> item in this.CurrentDevicePoint.DynamicPointOrValuePoint)
                {
                    items.Add(item);
                }
                this.ValueItemsSource = items;

                int minSet = 0;
                // The stored value must parse as an int; text such as "2.5" or an empty string
                // leaves the current selection unchanged.
                if (int.TryParse(this.CurrentDevicePoint.DevicePointValue, out minSet))
                {
                    this.SelectedValue = minSet;
                }
            }
        }
    }
}
