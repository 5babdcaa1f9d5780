/*
 * Popup dialog that opens centred on screen, uses the "NormalWindow" style at run time, and closes
 * on Escape; subclasses extend key handling by overriding ProcessKeyDown.
 */
namespace LanraBex.Windows
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// 弹出对话框
    /// </summary>
    public class BasePopupDialog : BaseWindow
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public BasePopupDialog()
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        /// <summary>
        /// 加载资源
        /// </summary>
        protected override void LoadResources()
        {
            // The style is looked up only outside design mode, so the designer shows the window
            // without it.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                //设置默认样式
                Style = StyleManager.GetStyle("NormalWindow");
            }
        }

        /// <summary>
        /// 按键
        /// </summary>
        /// <param name="e">键盘事件</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Runs before the base handler, so an override sees each key first.
            ProcessKeyDown(e);
            base.OnKeyDown(e);
        }

        /// <summary>
        /// 处理按键
        /// </summary>
        /// <param name="e">键盘事件</param>
        protected virtual void ProcessKeyDown(KeyEventArgs e)
        {
            // Escape closes only when CloseButtonVisibility equals this window's own Visibility,
            // e.g. both Visible.
            if (e.Key == Key.Escape && (CloseButtonVisibility == Visibility))
            {
                Close();
            }
        }
    }
}
