/*
 * Provides the shared base for point-setting user controls: dependency properties describe one
 * device point (index, name, long value, read-only flag, button text, display type, input length),
 * and an event lets subclasses report that the user wants the value written. BindingDevicePoint
 * attaches the control to a DevicePointModel. Unless the binding is write-only, later changes to
 * the model's DevicePointValue are parsed and pushed into Value on the UI thread, so the control
 * mirrors the device. IsReadOnly drives SetVisible, so hiding the set action takes only the one
 * flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WelneTro.DeviceManagerTool.Zigbee
{
    /// <summary>
    /// 设置设备点基类
    /// </summary>
    public class BaseSetPointControl : UserControl
    {
        /// <summary>
        /// Default 1, so a control with no index set targets point 1; subclasses use it to look
        /// their point up.
        /// </summary>
        public static readonly DependencyProperty PointIndexProperty = DependencyProperty.Register("PointIndex", typeof(int), typeof(BaseSetPointControl), new PropertyMetadata(1));

        public int PointIndex
        {
            get { return (int)GetValue(PointIndexProperty); }
            set { SetValue(PointIndexProperty, value); }
        }

        public static readonly DependencyProperty FullNameProperty = DependencyProperty.Register("FullName", typeof(string), typeof(BaseSetPointControl), new PropertyMetadata(""));

        public string FullName
        {
            get { return (string)GetValue(FullNameProperty); }
            set { SetValue(FullNameProperty, value); }
        }

        /// <summary>
        /// Holds the point value as a long. The change callback is empty, so setting Value has no
        /// effect beyond bindings.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(long), typeof(BaseSetPointControl), new PropertyMetadata(0L, (obj, args) =>
        {
        }));

        public long Value
        {
            get { return (long)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Changing the flag recomputes SetVisible: true gives Hidden, false gives Visible. The
        /// callback runs only on an actual change, so the defaults (false and Visible) already
        /// agree.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(BaseSetPointControl), new PropertyMetadata(false, (obj, args) =>
        {
            var ctrl = obj as BaseSetPointControl;
            if (ctrl != null)
            {
                if (ctrl.IsReadOnly)
                {
                    // Hidden, unlike Collapsed, keeps the element's space, so the layout does not
                    // shift.
                    ctrl.SetVisible = System.Windows.Visibility.Hidden;
                }
                else
                {
                    ctrl.SetVisible = System.Windows.Visibility.Visible;
                }
            }
        }));

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public static readonly DependencyProperty SetVisibleProperty = DependencyProperty.Register("SetVisible", typeof(System.Windows.Visibility), typeof(BaseSetPointControl), new PropertyMetadata(Visibility.Visible));

        public System.Windows.Visibility SetVisible
        {
            get { return (System.Windows.Visibility)GetValue(SetVisibleProperty); }
            set { SetValue(SetVisibleProperty, value); }
        }

        public static readonly DependencyProperty SetButtonNameProperty = DependencyProperty.Register("SetButtonName", typeof(string), typeof(BaseSetPointControl), new PropertyMetadata("设置"));

        public string SetButtonName
        {
            get { return (string)GetValue(SetButtonNameProperty); }
            set { SetValue(SetButtonNameProperty, value); }
        }

        public static readonly DependencyProperty ShowTypeProperty = DependencyProperty.Register("ShowType", typeof(PointValueShowType), typeof(BaseSetPointControl), new PropertyMetadata(PointValueShowType.Default));

        public PointValueShowType ShowType
        {
            get { return (PointValueShowType)GetValue(ShowTypeProperty); }
            set { SetValue(ShowTypeProperty, value); }
        }

        public static readonly DependencyProperty MaxInputLengthProperty = DependencyProperty.Register("MaxInputLength", typeof(int), typeof(BaseSetPointControl), new PropertyMetadata(5));
        /// <summary>
        /// 允许输入的最大字符个数
        /// </summary>
        public int MaxInputLength
        {
            get { return (int)GetValue(MaxInputLengthProperty); }
            set { SetValue(MaxInputLengthProperty, value); }
        }

        /// <summary>
        /// Raised through OnSettingPointValue once the user has chosen a value to write, with this
        /// control as sender and an empty EventArgs.
        /// </summary>
        public event EventHandler<EventArgs> SettingPointValue;

        protected void OnSettingPointValue()
        {
            if (SettingPointValue != null)
            {
                SettingPointValue(this, new EventArgs());
            }
        }

        DevicePointModel m_CurrentDevicePoint;
        /// <summary>
        /// 当前绑定的设备点
        /// </summary>
        public DevicePointModel CurrentDevicePoint
        {
            get { return m_CurrentDevicePoint; }
            protected set { m_CurrentDevicePoint = value; }
        }
        /// <summary>
        /// 绑定设备点
        /// </summary>
        /// <param name="devicePoint"></param>
        /// <param name="isWriteOnly"></param>
        public virtual void BindingDevicePoint(DevicePointModel devicePoint, bool isWriteOnly = false)
        {
            // Detach from the old point first so its later value changes no longer reach this
            // control.
            if (m_CurrentDevicePoint != null)
            {
                m_CurrentDevicePoint.PropertyChanged -= M_CurrentDevicePoint_PropertyChanged;
            }

            // A null argument only detaches: CurrentDevicePoint keeps the old point, but its
            // updates are no longer received.
            if (devicePoint != null)
            {
                m_CurrentDevicePoint = devicePoint;
                // Write-only points are stored as the target but never subscribed, so readings
                // from the device do not overwrite Value.
                if (!isWriteOnly)
                {
                    // Removing before adding keeps exactly one subscription when the same point is
                    // bound twice; removing a handler that is not attached does nothing.
                    devicePoint.PropertyChanged -= M_CurrentDevicePoint_PropertyChanged;
                    devicePoint.PropertyChanged += M_CurrentDevicePoint_PropertyChanged;
                }
            }
        }

        private void M_CurrentDevicePoint_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            DevicePointModel model = sender as DevicePointModel;
            // Only DevicePointValue changes matter, and only from the currently bound point;
            // events from a point that has since been replaced are ignored.
            if (model != null && e.PropertyName == "DevicePointValue")
            {
                if (model == m_CurrentDevicePoint)
                {
                    long value = 0;

                    // Non-numeric text leaves Value unchanged; for example "25" becomes 25, while
                    // "abc" is dropped.
                    if (long.TryParse(model.DevicePointValue, out value))
                    {
                        // BeginInvoke queues the assignment on the control's dispatcher, so the
                        // dependency property is set on the UI thread whichever thread raised
                        // PropertyChanged.
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.Value = value;
                        }));
                    }
                }
            }
        }
    }
}
