/*
 * Provides the text-box editor for numeric and plain point values. It sets the editor's check
 * type, limits, length and precision from the point model, and checks the typed text before
 * handing it back. The constructor caps the length, and a one-shot Loaded handler applies the
 * limits and the stored value. GetDevicePointValue reapplies the limits when the point's range
 * follows another point, then returns the text, or null after showing a message. SetValueData lets
 * a caller override the length and limits afterwards.
 */
using WelneTro.Utility.MultiLanguage;
using System;
using System.Windows;
using System.Windows.Controls;
using LanraBex.Windows;
using LanraBex.Windows.Controls.Editor;

namespace WelneTro.DeviceManagerTool.DevicePointControl
{
    /// <summary>
    /// 默认的测点数据控件
    /// </summary>
    public partial class DefaultDevicePointControl : BaseDevicePointControl
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public DefaultDevicePointControl(DevicePointModel devicePoint)
            : base(devicePoint)
        {
            InitializeComponent();

            // Limits and the stored value are applied on Loaded rather than here, once the editor
            // is in the visual tree and can take focus.
            this.Loaded += new RoutedEventHandler(DefaultDevicePointControl_Loaded);
            // This length is set for every point class at construction; SetDevicePointValueRange
            // sets it again only for Float, AnalogValue and Int points.
            this.txtDevicePointValue.MaxLength = devicePoint.ValueLength;            
        }

        void DefaultDevicePointControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing limits the setup to the first load, so reattaching the control does
            // not reset the text the user typed.
            this.Loaded -= new RoutedEventHandler(DefaultDevicePointControl_Loaded);

            SetDevicePointControlParam();
        }

        /// <summary>
        /// 获取测点值
        /// </summary>
        /// <returns></returns>
        public override object GetDevicePointValue()
        {
            // 测点值关联了其他测点时，重新设置值范围
            if (CurrentDevicePoint.PVRIndex > 0 && !string.IsNullOrEmpty(CurrentDevicePoint.PVRDesc) && CurrentDevicePoint.DevicePointIndex != CurrentDevicePoint.PVRIndex)
            {               
                // DevicePointControlDialog calls AdjustPointValueRange just before this method, so
                // reapplying the range here copies the point's MinValue and MaxValue as they are
                // now into the editor before the text is checked.
                SetDevicePointValueRange();
            }

            object devicePointValue;
            // Range checks run for every Int point and for any editor whose check type is not
            // PosInteger. DateTime and other classes, which get PosInteger, go to the else branch
            // and return the text unchecked.
            if (this.txtDevicePointValue.CheckType != ValueCheckType.PosInteger || CurrentDevicePoint.DevicePointClassId == (int)ControlType.Int)
            {
                if (string.IsNullOrEmpty(this.txtDevicePointValue.Text))
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.PointValueCantNull"));
                    // Null tells the dialog that nothing is to be sent; the message has already
                    // been shown.
                    return null;
                }
                else if (this.CurrentDevicePoint.MinValue <= this.CurrentDevicePoint.MaxValue)
                {
                    // This is reached only when MinValue is not above MaxValue. Example: with Min
                    // 0, Max 100 and text "150", the test below fails and the over-range message
                    // ends with "(0 ~ 100)".
                    double value = Convert.ToDouble(this.txtDevicePointValue.Text);
                    if (value < this.CurrentDevicePoint.MinValue || value > this.CurrentDevicePoint.MaxValue)
                    {
                        // Equal limits allow a single value, so the message names it; with Min and
                        // Max both 5, typing 3 reports that only 5 can be set.
                        if (this.CurrentDevicePoint.MinValue == this.CurrentDevicePoint.MaxValue)
                        {
                            UiMessageBox.ShowDialog(String.Format(MultiLanguageHelper.GetMultiLanguage("Common.ThisPointOnlyCanSet") + this.CurrentDevicePoint.MinValue.ToString(), this.CurrentDevicePoint.MinValue, this.CurrentDevicePoint.MaxValue));
                            return null;
                        }
                        else
                        {
                            UiMessageBox.ShowDialog(String.Format("{2}({0} ~ {1})", this.CurrentDevicePoint.MinValue, this.CurrentDevicePoint.MaxValue, MultiLanguageHelper.GetMultiLanguage("Common.PointValueOverRange")));
                            return null;
                        }
                    }
                    else
                    {
                        // The validated string is returned, not the parsed double.
                        devicePointValue = this.txtDevicePointValue.Text;
                    }
                }
                else
                {
                    // A MinValue above MaxValue skips the range check entirely, so any non-empty
                    // text is returned as typed.
                    devicePointValue = this.txtDevicePointValue.Text;
                }
            }
            else
            {
                devicePointValue = this.txtDevicePointValue.Text;
            }
            return devicePointValue;
        }

        /// <summary>
        /// 设置控件
        /// </summary>
        private void SetDevicePointControlParam()
        {
            if (CurrentDevicePoint != null)
            {
                SetDevicePointValueRange();
                
                this.txtDevicePointValue.Value = CurrentDevicePoint.DevicePointValue;
                this.txtDevicePointValue.Focus();
                // Selecting the whole text lets the first keystroke replace the stored value.
                this.txtDevicePointValue.SelectAll();
            }
        }

        /// <summary>
        /// 设置控件值范围
        /// </summary>
        void SetDevicePointValueRange()
        {
            if (CurrentDevicePoint != null)
            {
                switch (CurrentDevicePoint.DevicePointClassId)
                {
                    case (int)ControlType.Float:
                    case (int)ControlType.AnalogValue:
                        {
                            this.txtDevicePointValue.CheckType = ValueCheckType.Double;
                            this.txtDevicePointValue.MinValue = CurrentDevicePoint.MinValue;
                            this.txtDevicePointValue.MaxValue = (int)CurrentDevicePoint.MaxValue;
                            this.txtDevicePointValue.MaxLength = CurrentDevicePoint.ValueLength;
                            // Precision is clamped to at least 1: Accuracy 0 gives 1, and Accuracy
                            // 3 gives 3.
                            this.txtDevicePointValue.Precision = CurrentDevicePoint.Accuracy < 1 ? 1 : CurrentDevicePoint.Accuracy;
                        }
                        break;
                    case (int)ControlType.Int:
                        {
                            // Only Int32 and UInt32 fields get the PosInteger check, and any other
                            // field type of an Int point uses Numeric. Both kinds still pass
                            // through the range check in GetDevicePointValue because the class is
                            // Int.
                            if (CurrentDevicePoint.DevicePointType == FieldType.Int32 || CurrentDevicePoint.DevicePointType == FieldType.UInt32)
                            {
                                this.txtDevicePointValue.CheckType = ValueCheckType.PosInteger;
                            }
                            else
                            {
                                this.txtDevicePointValue.CheckType = ValueCheckType.Numeric;
                            }
                            this.txtDevicePointValue.MinValue = CurrentDevicePoint.MinValue;
                            this.txtDevicePointValue.MaxValue = (int)CurrentDevicePoint.MaxValue;
                            this.txtDevicePointValue.MaxLength = CurrentDevicePoint.ValueLength;
                        }
                        break;
                    case (int)ControlType.DateTime:
                        // DateTime and unknown classes get PosInteger but no limits or length
                        // here, so only the constructor's MaxLength applies.
                        this.txtDevicePointValue.CheckType = ValueCheckType.PosInteger;
                        break;
                    default:
                        this.txtDevicePointValue.CheckType = ValueCheckType.PosInteger;
                        break;
                }
            }
        }

        /// <summary>
        /// 设置长度和值范围
        /// </summary>
        /// <param name="valueLength">允许输入的长度，小于等于0时按最大值的位数自动设置</param>
        /// <param name="minValue">最小值</param>
        /// <param name="maxValue">最大值</param>
        public void SetValueData(int valueLength, int minValue, int maxValue)
        {
            // Example: valueLength 0 and maxValue 65535 give MaxLength 5; a negative maxValue such
            // as -100 counts the minus sign, giving 4.
            if (valueLength > 0)
            {
                this.txtDevicePointValue.MaxLength = valueLength;
            }
            else
            {
                this.txtDevicePointValue.MaxLength = maxValue.ToString().Length;
            }

            // A reversed range leaves the editor's earlier limits in place, while the length above
            // is still updated.
            if (minValue <= maxValue)
            {
                this.txtDevicePointValue.MinValue = minValue;
                this.txtDevicePointValue.MaxValue = maxValue;
            }
        }
    }
}
