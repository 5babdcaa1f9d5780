/*
 * A popup dialog that holds a date-time value in the NowTime dependency property. The OK button
 * raises PageFinished so a subscriber can act on the value, while Cancel only sets the dialog
 * result to Cancel.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LanraBex.GPRSDTUTool.Controls
{
    /// <summary>
    /// DTU时间页面
    /// </summary>
    public partial class GPRS_DTU_DateTimePage : LanraBex.Windows.BasePopupDialog
    {
        #region  构造函数
        public GPRS_DTU_DateTimePage()
        {
            InitializeComponent();
        }
        #endregion

        #region 属性
        /// <summary>
        /// 当前时间
        /// </summary>
        public DateTime NowTime
        {
            // Reads and writes go through the dependency property so markup bindings share the
            // value. Its default is DateTime.Now, read once when the property is registered, so it
            // is not refreshed for each new instance.
            get { return (DateTime)GetValue(NowTimeProperty); }
            set { SetValue(NowTimeProperty, value); }
        }

        /// <summary>
        /// 当前时间
        /// </summary>
        public static readonly DependencyProperty NowTimeProperty =
            DependencyProperty.Register("NowTime", typeof(DateTime), typeof(GPRS_DTU_DateTimePage), new UIPropertyMetadata(DateTime.Now));
        #endregion

        #region 事件
        /// <summary>
        /// 页面执行完成事件
        /// </summary>
        public event EventHandler<EventArgs> PageFinished;
        /// <summary>
        /// 页面执行完成事件
        /// </summary>
        void OnPageFinished()
        {
            if (null != PageFinished)
                PageFinished(this, new EventArgs());
        }
        #endregion
        /// <summary>
        /// 确认按钮
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // OK sets no DialogResult, so closing the dialog is left to whatever PageFinished
            // handlers do.
            OnPageFinished();
        }
        /// <summary>
        /// 取消按钮
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = LanraBex.Windows.DialogResult.Cancel;
        }

    }
}
